/*
 * Base class for temporary modes that sit over another mode. Most capability flags and the far
 * clip distance are forwarded from PriorMode, or come from the base values when there is none.
 * Enter silences ValkyrieAudio and snapshots the world controls. Exit unsilences it and restores
 * the snapshot, so control changes made while this mode runs are undone.
 */
using UnityEngine;

public class TransientMode : Mode {
    /// <summary>
    /// The mode that came prior to this cutscene
    /// </summary>
    public Mode PriorMode { get; protected set; }

    /// <summary>
    /// Enter creates this snapshot and Exit reads it, so Exit depends on Enter having run first.
    /// </summary>
    private WorldControlSnapshot controlSnapshot;

    public TransientMode(WorldScript world, Mode priorMode) : base(world) {
        PriorMode = priorMode;
    }

    /// <summary>
    /// A null PriorMode is allowed and falls back to the base values. VRCalibrationMode relies on
    /// this when it is started without a prior mode.
    /// </summary>
    public override float PrimaryCameraClipFar => PriorMode == null ? base.PrimaryCameraClipFar : PriorMode.PrimaryCameraClipFar;

    public override bool AllowTerrainCollision => PriorMode == null ? base.AllowTerrainCollision : PriorMode.AllowTerrainCollision;
    public override bool AllowPauseMenu => PriorMode == null ?  base.AllowPauseMenu : PriorMode.AllowPauseMenu;
    public override bool AllowConsole => PriorMode == null ? base.AllowConsole : PriorMode.AllowConsole;
    public override bool AllowProcessCooldowns => PriorMode == null ? base.AllowProcessCooldowns : PriorMode.AllowProcessCooldowns;
    public override bool AllowProcessSky => PriorMode == null ? base.AllowProcessSky : PriorMode.AllowProcessSky;
    public override bool AllowProcessEntities => PriorMode == null ? base.AllowProcessEntities : PriorMode.AllowProcessEntities;
    public override bool AllowProcessShipControls => PriorMode == null ? base.AllowProcessShipControls : PriorMode.AllowProcessShipControls;
    public override bool AllowSoundLoops => PriorMode == null ? base.AllowSoundLoops : PriorMode.AllowSoundLoops;
    public override bool AllowAutoViewOverlayColor => PriorMode == null ? base.AllowAutoViewOverlayColor : PriorMode.AllowAutoViewOverlayColor;
    public override bool AllowAdvanceTime => PriorMode == null ? base.AllowAdvanceTime : PriorMode.AllowAdvanceTime;

    public override bool IsTransient => true;

    public override void Enter() {
        base.Enter();

        World.ValkyrieAudio.Silent = true;

        controlSnapshot = new WorldControlSnapshot(World);
    }

    public override void Exit() {
        base.Exit();

        World.ValkyrieAudio.Silent = false;

        controlSnapshot.Restore();
    }

    /// <summary>
    /// Ambient sound stays muted the whole time the mode is active.
    /// </summary>
    protected override void ProcessAudio() {
        World.SetAudioAmbientVolume(0);
    }

}
