/*
 * Game-over sequence for a broken windshield, timed by ModeTime over three seconds. Enter plays
 * the glass sound, ends and saves the game, and marks the ship destroyed. It also silences and
 * freezes the alien and shows the windshield. Process tints the internal view with the sky color,
 * then scales it and hides the cockpit canvas, and switches to GameOverMode after 3. Exit undoes
 * the alien freeze, the windshield, the jitter and the overlays.
 */
using UnityEngine;

public class ShipGlassBrokenMode : Mode {
    public ShipGlassBrokenMode(WorldScript world) : base(world) {
    }
    public override bool AllowPauseMenu => false;
    public override bool AllowConsole => false;
    public override bool AllowAutoViewOverlayColor => false;
    public override bool AllowProcessCooldowns => false;
    public override bool IsInAtmosphere => true;
    public override bool IsInLevel => true;

    public override void Enter() {
        base.Enter();

        Common.PlaySound(World.AudioAlienBreakGlass, 1f);

        World.GameState.GameInProgress = false;
        World.GameState.Save();

        World.ShipEnergy = 0;
        World.ShipSystemsOn = false;
        World.ShipDestroyed = true;
        World.ShipCrashed = true;

        World.AudioAlienMuttering.Stop();
        World.AudioAlienSnarl.Stop();
        World.AlienModel.GetComponent<Animator>().enabled = false;
        World.CockpitWindshield.SetActive(true);
    }
    public override void Exit() {
        base.Exit();

        World.AlienModel.GetComponent<Animator>().enabled = true;
        World.CockpitWindshield.SetActive(false);
        World.ShipJitter = 0;
        World.CockpitViewInternalOverlay.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);
        World.CockpitViewExternalOverlay.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);
    }

    protected override void Process() {
        base.Process();

        // The windows are tested latest first, so each frame falls into one of them. Before the
        // first second nothing changes.
        if(ModeTime > 3) {
            World.ActiveMode = new GameOverMode(World);

        } else if(ModeTime > 2) {
            World.CockpitCanvas.gameObject.SetActive(false);
            float progress = Common.TimeProgressReverse(ModeTime, 2, 3);
            World.CockpitViewInternalOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r * progress, World.SkyColor.g * progress, World.SkyColor.b * progress, 1f);
        } else if(ModeTime > 1) {
            // Between 1 and 2 seconds, the sky color is kept and progress serves as the overlay's
            // alpha.
            float progress = Common.TimeProgress(ModeTime, 1, 2);
            World.CockpitViewInternalOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r, World.SkyColor.g, World.SkyColor.b, progress);
        }
    }
}
