/*
 * Moves the player and the dock platform up or down between hangar levels, frame by frame, until
 * the ship stops at the hangar center and control passes to DockedMode. Enter starts the lift
 * motor sound at zero pitch. Process turns velocity into player movement, sets the platform height
 * from the player's height, and sets motor volume and pitch from speed. Exit resets the platform
 * and stops the sound. Crossing two units above or below center wraps the player four units back,
 * steps CurrentLevel, saves, and decides whether to keep going.
 */
using UnityEngine;
public class DockLevelChangeMode : NonAtmosphereMode
{
    #region Constructors

    public DockLevelChangeMode(WorldScript world, DockLevelChangeDirection direction, bool allowControl, bool themeMusicAfterStop) : base(world)
    {
        this.Direction = direction;
        this.AllowControl = allowControl;
        this.ThemeMusicAfterStop = themeMusicAfterStop;
    }

    #endregion

    #region Properties

    public DockLevelChangeDirection Direction { get; private set; }
    public bool AllowControl { get; private set; }
    public bool ThemeMusicAfterStop { get; private set; }
    public override bool AllowPauseMenu { get { return false; } }
    public override bool AllowConsole { get { return false; } }
    public override bool AllowAdvanceTime { get { return false; } }

    #endregion Properties

    #region Fields

    /// <summary>
    /// Signed vertical speed in units per second, with positive meaning up. It starts at zero, so
    /// each trip accelerates from rest.
    /// </summary>
    float velocity;
    /// <summary>
    /// Starts true, so the first boundary crossing always happens, and it is recomputed at every
    /// crossing. The stop and decelerate branches below apply only once it is false.
    /// </summary>
    bool changingLevel = true;
    readonly float minVelocity = 0.5f;
    readonly float maxVelocity = 4;
    readonly float velocityChangeRate = 4;
    /// <summary>
    /// Equals the position DockedMode.Enter gives the player, so offset measures distance from
    /// where docking places the ship.
    /// </summary>
    readonly Vector3 hangarCenter = new Vector3(-4, -50, 0);

    #endregion Fields

    #region Methods

    public override void Enter()
    {
        base.Enter();

        // Kick off dock lift motor sound.
        World.AudioDockLiftMotor.pitch = 0;
        Common.PlaySound(World.AudioDockLiftMotor, 1);
    }

    public override void Exit()
    {
        base.Exit();

        // Reset platform.
        World.DockPlatform.transform.localPosition = Vector3.zero;

        // Stop dock lift motor sound.
        World.AudioDockLiftMotor.Stop();
    }

    protected override void Init()
    {
        base.Init();
    }

    protected override void Process()
    {
        base.Process();

        // Move player, must move player before platform so DockedMode is consistent.
        World.PlayerContainer.transform.position += velocity * Vector3.up * Time.deltaTime;

        // Move dock platform.
        World.DockPlatform.transform.localPosition = new Vector3(0, World.PlayerContainer.transform.position.y - hangarCenter.y, 0);

        Vector3 offset = World.PlayerContainer.transform.position - this.hangarCenter;

        // Dock lift sound.
        Common.UpdateSound(World.AudioDockLiftMotor, Mathf.Clamp(Mathf.Abs(velocity), 0.2f, 2) / 2.5f, Mathf.Clamp(Mathf.Abs(velocity), 0.2f, 2) / 2.5f);

        switch (Direction)
        {
            case DockLevelChangeDirection.Up:

                // Stop on center.
                if (!changingLevel && offset.y > 0)
                {
                    if (ThemeMusicAfterStop)
                    {
                        World.StopAllMusic();
                        Common.PlayMusic(World.AudioMusicTheme);
                    }
                    // DockedMode.Enter then snaps the player exactly onto the hangar center.
                    World.ActiveMode = new DockedMode(World);
                }

                // Start decelerating when nearing center.
                else if (!changingLevel && offset.y < 0 && offset.y > -2)
                {
                    // Deceleration never drops below minVelocity, so the ship keeps creeping
                    // upward until offset.y passes zero and the stop branch fires. For example,
                    // velocity 4 with deltaTime 0.1 becomes 3.6.
                    velocity = Mathf.Clamp(velocity - (velocityChangeRate * Time.deltaTime), minVelocity, maxVelocity);
                }

                // Start accelerating.
                else
                {
                    // Acceleration is 4 units per second squared, so full speed of 4 is reached
                    // after one second from rest.
                    velocity = Mathf.Clamp(velocity + (velocityChangeRate * Time.deltaTime), 0, maxVelocity);
                }

                break;

            case DockLevelChangeDirection.Down:

                // Stop on center.
                if (!changingLevel && offset.y < 0)
                {
                    if (ThemeMusicAfterStop)
                    {
                        World.StopAllMusic();
                        Common.PlayMusic(World.AudioMusicTheme);
                    }
                    World.ActiveMode = new DockedMode(World);
                }

                // Start decelerating when nearing center.
                else if (!changingLevel && offset.y > 0 && offset.y < 2)
                {
                    // Mirror of the Up case with negative speeds, clamped between -4 and -0.5.
                    velocity = Mathf.Clamp(velocity + (velocityChangeRate * Time.deltaTime), -maxVelocity, -minVelocity);
                }

                // Start accelerating.
                else
                {
                    velocity = Mathf.Clamp(velocity - (velocityChangeRate * Time.deltaTime), -maxVelocity, 0);
                }

                break;
        }

        // Check for level change.
        if (offset.y > 2)
        {
            // Wraps the shaft: an offset of 2.1 becomes -1.9, so each level is crossed in the same
            // four-unit span around the center.
            World.PlayerContainer.transform.position -= 4 * Vector3.up;
            World.GameState.CurrentLevel++;
            World.GameState.Save();
            World.PreparePilotStats();
            Common.PlaySound(World.AudioMenuUp);
            // Keeps moving only if control is allowed, NavUp is still held and another level
            // exists above. With AllowControl false, the lift always stops at the next level.
            changingLevel = AllowControl && World.Inputs.NavUp.Pressed && World.GameState.CurrentLevel + 1 <= World.GameState.MaxLevel;
        }
        else if (offset.y < -2)
        {
            World.PlayerContainer.transform.position += 4 * Vector3.up;
            World.GameState.CurrentLevel--;
            World.GameState.Save();
            World.PreparePilotStats();
            Common.PlaySound(World.AudioMenuDown);
            // Same rule as above for the downward direction, checked against MinLevel.
            changingLevel = AllowControl && World.Inputs.NavDown.Pressed && World.GameState.CurrentLevel - 1 >= World.GameState.MinLevel;
        }
    }

    protected override void ProcessAudio()
    {
        base.ProcessAudio();
    }

    #endregion Methods
}
