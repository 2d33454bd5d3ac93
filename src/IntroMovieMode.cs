/*
 * Plays the intro animation with the cockpit hidden and the sun light on, then switches to
 * TitleMode when the animation reaches its end or the player skips. A skip press jumps the
 * animation to its end and stops the intro music. The flag it sets makes the next Process perform
 * the switch.
 */
using UnityEngine;

public class IntroMovieMode : NonAtmosphereMode
{
    #region Constructors

    public IntroMovieMode(WorldScript world) : base(world)
    {
    }

    #endregion

    #region Mode Properties

    public override bool AllowPauseMenu { get { return false; } }
    public override bool AllowConsole { get { return false; } }

    #endregion

    #region Fields

    bool skipOnNextProcess;
    
    #endregion

    #region Methods

    protected override void Init()
    {
        base.Init();
    }

    public override void Enter()
    {
        base.Enter();

        // Hide player ship.
        World.Cockpit.SetActive(false);
        World.CockpitCanvas.gameObject.SetActive(false);
        World.SunLight.GetComponent<Light>().enabled = true;

        // Start animation.
        World.IntroAnimation.enabled = true;
        World.IntroAnimation.time = 0;
        World.IntroAnimation.Play();
    }

    protected override void Process()
    {
        base.Process();

        // Readjust position of sun light.
        World.SunLight.transform.localRotation = Quaternion.Euler(new Vector3(45, 0, 0));

        // Jump to title screen.
        if (skipOnNextProcess || World.IntroAnimation.time >= World.IntroAnimation.duration)
        {
            // Time is pinned to the duration before Stop, so the animation rests on its final
            // frame.
            World.IntroAnimation.time = World.IntroAnimation.duration;
            World.IntroAnimation.Stop();
            World.AudioMusicIntro.Stop();

            World.StopAllMusic();
            World.ActiveMode = new TitleMode(World);
        }

        // Skip to the end of the animation when the user presses the space bar.
        if (World.Inputs.NavSubmit.PressedThisFrame || World.Inputs.NavCancel.PressedThisFrame)
        {
            World.IntroAnimation.time = World.IntroAnimation.duration;
            World.AudioMusicIntro.Stop();
            // The switch is deferred to the next frame through this flag rather than made
            // immediately.
            skipOnNextProcess = true;
        }
    }

    #endregion Methods
}
