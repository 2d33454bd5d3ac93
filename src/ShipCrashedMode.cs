/*
 * Crash sequence driven by ModeTime and lasting five seconds. Enter ends and saves the game, marks
 * the ship destroyed and blacks out the instruments. Process shakes the ship, flashes the external
 * view in random bright colors, and plays explosion sounds for the first 2.5 seconds. It then
 * tints and darkens the internal view, hides the cockpit canvas, and after 5 seconds moves on.
 * Exit clears the jitter and all three overlays.
 */
using UnityEngine;

public class ShipCrashedMode : AtmosphereMode {
    public ShipCrashedMode(WorldScript world) : base(world) {
    }
    public override bool AllowPauseMenu => false;
    public override bool AllowConsole => false;
    public override bool AllowAutoViewOverlayColor => false;
    public override bool AllowProcessCooldowns => false;
    public override bool IsInAtmosphere => true;

    private float colorCycleCooldown = 0;

    public override void Enter() {
        base.Enter();

        // Saving with GameInProgress false leaves the title menu's Continue item disabled
        // afterwards.
        World.GameState.GameInProgress = false;
        World.GameState.Save();

        World.ShipEnergy = 0;
        World.ShipSystemsOn = false;
        World.ShipDestroyed = true;
        World.ShipCrashed = true;

        World.CockpitInstrumentsOverlay.GetComponent<UnityEngine.UI.Image>().color = new Color(0, 0, 0, 1);
    }
    public override void Exit() {
        base.Exit();

        World.ShipJitter = 0;
        World.CockpitInstrumentsOverlay.GetComponent<UnityEngine.UI.Image>().color = new Color(0, 0, 0, 0);
        World.CockpitViewInternalOverlay.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);
        World.CockpitViewExternalOverlay.GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);
    }

    protected override void Process() {
        base.Process();

        World.ShipJitter = 2;

        if(World.Cooldown(ref colorCycleCooldown)) {
            World.CockpitViewExternalOverlay.GetComponent<Renderer>().material.color = new Color(Random.Range(0.5f, 1f), Random.Range(0.5f, 1f), Random.Range(0.5f, 1f), 1);
            if(ModeTime < 2.5f) {
                Common.PlaySound(World.AudioExplosion, Random.Range(0.6f, 0.9f), Random.Range(0.4f, 0.7f));
            }
            // Color flashes repeat every 0.05 for the whole sequence. Explosion sounds only
            // accompany them before 2.5 seconds.
            colorCycleCooldown = 0.05f;
        }

        if(ModeTime > 2.5f) {
            World.CockpitCanvas.gameObject.SetActive(false);
        }
        if(ModeTime > 5) {
            // A droid run skips the game over screen. It returns to the title with droid mode
            // switched off.
            if(World.GameState.DroidMode) {
                World.GameState.DroidMode = false;
                World.ActiveMode = new TitleMode(World);
            } else {
                World.ActiveMode = new GameOverMode(World);
            }
        
        } else if(ModeTime >= 2.5f) {
            // From 2.5 until 5 seconds, the overlay stays opaque, with the sky color scaled by
            // progress taken over the 2.5 to 3 window.
            float progress = Common.TimeProgressReverse(ModeTime, 2.5f, 3);
            World.CockpitViewInternalOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r * progress, World.SkyColor.g * progress, World.SkyColor.b * progress, 1f);
        } else if(ModeTime >= 2) {
            // Between 2 and 2.5 seconds, the overlay keeps the sky color and progress serves as
            // its alpha.
            float progress = Common.TimeProgress(ModeTime, 2, 2.5f);
            World.CockpitViewInternalOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r, World.SkyColor.g, World.SkyColor.b, progress);
        }
    }

    /// <summary>
    /// Ambient volume follows progress across the full 0 to 5 window. ValkyrieAudio is cleared on
    /// every frame of the crash.
    /// </summary>
    protected override void ProcessAudio() {
        World.SetAudioAmbientVolume(Common.TimeProgressReverse(ModeTime, 0, 5));
        World.ValkyrieAudio.Clear();
    }
}
