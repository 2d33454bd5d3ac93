/*
 * Idle state while the ship sits in the hangar. Enter puts the player at the hangar center facing
 * 90 degrees of yaw, clears the level and ship movement, closes the launch doors, zeroes energy
 * and builds pilot stats. Process waits for input: NavUp or NavDown, once
 * LaunchDoorLevelChangeCooldown is cool, start a controllable DockLevelChangeMode if a level
 * exists that way. NavSubmit starts DockExitMode. ProcessAudio silences ambient and ship audio
 * every frame without calling the base.
 */
using UnityEngine;

public class DockedMode : NonAtmosphereMode
{
    #region Constructors

    public DockedMode(WorldScript world) : base(world)
    {
    }

    #endregion

    #region Mode Properties

    public override bool AllowPauseMenu { get { return true; } }
    public override bool AllowConsole { get { return true; } }
    public override bool AllowAdvanceTime { get { return false; } }

    #endregion Mode Properties

    #region Methods

    public override void Enter()
    {
        base.Enter();

        // Reset sector display.
        World.CockpitTextSector.text = "0000-0000";

        // Put player at center of hangar.
        this.World.PlayerContainer.transform.position = new Vector3(-4f, -50f, 0);
        this.World.PlayerContainer.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));

        // Clear level.
        World.ClearLevel();

        // Clear ship movement.
        World.ClearShipMovement();

        // Close launch doors.
        World.LaunchDoorUpper.transform.localPosition = new Vector3(0, 0, 0);
        World.LaunchDoorLower.transform.localPosition = new Vector3(0, 0, 0);

        // Disable energy.
        World.ShipEnergy = 0;

        // Create pilot stats.
        World.PreparePilotStats();
    }

    protected override void Process()
    {
        base.Process();

        // If a direction is pressed while the cooldown is cool, that branch is taken even when no
        // level exists that way. NavSubmit is then not checked that frame.
        if (World.IsCool(World.LaunchDoorLevelChangeCooldown) && World.Inputs.NavUp.Pressed)
        {
            // Up to previous level.
            if (World.GameState.CurrentLevel < World.GameState.MaxLevel)
            {
                World.StopAllMusic();
                // Passing true lets a held key carry the lift through further levels. Passing
                // false means no theme music restarts on arrival.
                World.ActiveMode = new DockLevelChangeMode(World, DockLevelChangeDirection.Up, true, false);
            }
        }
        else if (World.IsCool(World.LaunchDoorLevelChangeCooldown) && World.Inputs.NavDown.Pressed)
        {
            // Down to next level.
            if (World.GameState.CurrentLevel > World.GameState.MinLevel)
            {
                World.StopAllMusic();
                World.ActiveMode = new DockLevelChangeMode(World, DockLevelChangeDirection.Down, true, false);
            }
        }
        else if (World.Inputs.NavSubmit.PressedThisFrame)
        {
            // Activate launch doors and take off.
            World.ActiveMode = new DockExitMode(World);
        }
    }

    /// <summary>
    /// Replaces the base audio handling entirely and forces every ship sound to zero each frame.
    /// </summary>
    protected override void ProcessAudio()
    {
        World.SetAudioAmbientVolume(0);
        World.ValkyrieAudio.SystemsOn = false;
        World.ValkyrieAudio.SetEngine(0, 1);
        World.ValkyrieAudio.SetTurbine(0, 1);
        World.ValkyrieAudio.SetEngine(0, 1);
        World.ValkyrieAudio.SetHiss(0, 1);
    }

    #endregion Methods
}
