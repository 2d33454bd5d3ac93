/*
 * Plays the end-of-game sequence: a one-second fade to black, then a scene stripped of cockpit,
 * fog and sky colour while an animation plays and a text panel scrolls up. Init measures how far
 * the text must travel, Enter shows the panel at the start position, Process drives the fade,
 * scroll and animation, and Exit hides the panel. When both scroll and animation finish, or the
 * player skips, the game state is cleared. Control then passes to HighScoresMode for a qualifying
 * score, or to TitleMode otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameCompleteMode : Mode
{
    #region Constructors

    public GameCompleteMode(WorldScript world) : base(world)
    {
    }

    #endregion

    #region Mode Properties

    public override bool AllowPauseMenu { get { return false; } }
    public override bool AllowConsole { get { return false; } }

    #endregion Mode Properties

    #region Fields

    bool startedAnimation;
    bool skipOnNextProcess;
    float textScrollPosition;
    float textScrollLength;

    #endregion Fields

    #region Methods

    protected override void Init()
    {
        base.Init();

        // Starts the container 20 units below the canvas's lower half-height; a canvas 600 high
        // gives -320.
        textScrollPosition = -(World.UICanvas.GetComponent<RectTransform>().rect.height / 2) - 20f;

        foreach (Transform child in World.GameCompleteContainer.transform)
        {
            var childRectTransform = child.GetComponent<RectTransform>();
            if (childRectTransform != null)
                textScrollLength = Mathf.Max(textScrollLength, -childRectTransform.anchoredPosition.y + childRectTransform.rect.yMax);
        }
        // Adds half the canvas height; with the numbers above, 520 + 300 gives a scroll end of
        // 820.
        textScrollLength = textScrollLength + World.UICanvas.GetComponent<RectTransform>().rect.height / 2;
    }

    public override void Enter()
    {
        base.Enter();

        World.GameCompletePanel.SetActive(true);

        World.GameCompleteContainer.GetComponent<RectTransform>().localPosition = new Vector3(0, textScrollPosition, 0);
    }

    public override void Exit()
    {
        base.Exit();

        World.GameCompletePanel.SetActive(false);
    }

    protected override void Process()
    {
        base.Process();

        // The scene settings in this block are reapplied every frame once the first second has
        // passed.
        if (ModeTime > 1)
        {
            #region Table

            World.ShipOriginalCameraAngle = Vector3.zero;
            World.Cockpit.SetActive(false);
            World.CockpitCanvas.gameObject.SetActive(false);
            World.Skybox.GetComponent<Renderer>().material.SetColor("_Color", Color.black);
            World.SkySphere.GetComponent<Renderer>().material.SetColor("_Color", Color.black);
            RenderSettings.fog = false;
            RenderSettings.fogColor = Color.black;
            var starboxColor = World.Starbox.GetComponent<Renderer>().material.color;
            starboxColor.a = 1;
            World.Starbox.GetComponent<Renderer>().material.SetColor("_Color", starboxColor);
            World.SunLight.GetComponent<Light>().enabled = true;

            // Guarded so the animation restarts from zero only once.
            if (!startedAnimation)
            {
                World.GameCompleteAnimation.enabled = true;
                World.GameCompleteAnimation.time = 0;
                World.GameCompleteAnimation.Play();
                startedAnimation = true;
            }

            float progress;

            // Fade in.
            progress = Common.TimeProgressReverse(ModeTime, 1, 2);
            World.CockpitViewInternalOverlay.GetComponent<Renderer>().material.color = new Color(0, 0, 0, progress);
            World.SunLight.transform.localRotation = Quaternion.Euler(new Vector3(45, 0, 0));

            if (ModeTime > 5)
            {
                // Scroll messages.
                textScrollPosition += 20 * Time.deltaTime;
            }

            // Move to next mode.
            if (skipOnNextProcess || (textScrollPosition > textScrollLength && World.GameCompleteAnimation.time >= World.GameCompleteAnimation.duration))
            {
                World.GameCompleteAnimation.time = World.GameCompleteAnimation.duration;
                World.GameCompleteAnimation.Stop();

                if (World.GameHighScores.IsHighScore(World.GameState.Score))
                {
                    // The score is read before GameState.Clear is called. The level passed is 100.
                    int playerScore = World.GameState.Score;
                    World.GameState.Clear();
                    World.ActiveMode = new HighScoresMode(World, 100, playerScore);
                }
                else
                {
                    World.GameState.Clear();
                    World.ActiveMode = new TitleMode(World);
                }
            }

            // Skip to the end of the animation when the user presses the space bar.
            if (World.Inputs.NavSubmit.PressedThisFrame || World.Inputs.NavCancel.PressedThisFrame)
            {
                World.GameCompleteAnimation.time = World.GameCompleteAnimation.duration;
                World.AudioMusicIntro.Stop();
                skipOnNextProcess = true;
            }

            #endregion
        }
        else
        {
            // Fade out.
            float progress = Common.TimeProgress(ModeTime, 0, 1);
            World.CockpitViewInternalOverlay.GetComponent<Renderer>().material.color = new Color(0, 0, 0, progress);
        }

        // Written every frame, including during the fade, so the panel stays at its start position
        // until scrolling begins.
        World.GameCompleteContainer.GetComponent<RectTransform>().localPosition = new Vector3(0, textScrollPosition, 0);
    }


    #endregion Methods
}
