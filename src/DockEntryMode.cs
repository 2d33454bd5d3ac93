/*
 * Handles the ship flying back into the dock at the end of a level, then scores the level. Before
 * docking, ProcessEntry cycles the tunnel lights, fades the ambient sound and shuts the doors once
 * the ship passes x = -4. When the entry animation has finished it parks the ship. After that,
 * ProcessDocked steps through numbered phases on a timer. It awards a bonus for newly rescued
 * pilots, stores the level's rescue record and checks it against the level's target. Levels that
 * meet the target also award an enemies bonus, move the level range forward and move on to the
 * next level or the completion screen. Levels that miss the target go to DockedMode.
 */
using UnityEngine;
using UnityEngine.UI;
public class DockEntryMode : NonAtmosphereMode
{
    private bool docked;
    private int dockedPhase;
    private int lastDockedPhase;
    private bool dockedPhaseChanged;
    private float dockedDelayCooldown;
    private int bonusPointAwardCount;
    public DockEntryMode(WorldScript world) : base(world)
    {
        // Nothing.
    }
    public override float PrimaryCameraClipFar => 2000.0f;
    public override bool AllowAdvanceTime => false;
    public override bool AllowAutoViewOverlayColor => false;
    public override bool AllowProcessShipControls => false;
    public override bool AllowShipJitter => true;
    public override bool IsInLevel => true;
    protected override void Init()
    {
        base.Init();
        this.docked = false;
        this.dockedPhase = 0;
        this.lastDockedPhase = 0;
        this.dockedPhaseChanged = false;
        World.ClearEntities();
        if(World.ShipAlienInside)
        {
            World.ShipAlienInside = false;
        }
        // The launch doors start apart. ProcessEntry moves both back to the origin once the ship
        // is inside.
        World.LaunchDoorUpper.transform.localPosition = new Vector3(0, 1.484219f, 0);
        World.LaunchDoorLower.transform.localPosition = new Vector3(0, -1.484219f, 0);
        World.DockEntryAnimation.enabled = true;
        World.DockEntryAnimation.Stop();
        World.DockEntryAnimation.time = 0;
    }
    public override void Enter()
    {
        base.Enter();
        World.CockpitTextSector.text = "0000-0000";
        World.DockEntryAnimation.enabled = true;
        World.DockEntryAnimation.Play();
        // Throttle, input and active ship motion are all zeroed, since ship controls are turned
        // off in this mode and the animation moves the ship.
        World.InputVelocity = 0;
        World.InputRoll = 0;
        World.InputPitch = 0;
        World.InputYaw = 0;
        World.InputLateralThrust = 0;
        World.InputVerticalThrust = 0;
        World.ShipActiveRoll = 0;
        World.ShipActivePitch = 0;
        World.ShipActiveYaw = 0;
        World.ShipActiveLateralThrust = 0;
        World.ShipActiveVerticalThrust = 0;
    }
    public override void Exit()
    {
        base.Exit();
        World.DockEntryAnimation.Pause();
        World.DockEntryAnimation.enabled = false;
    }
    protected override void Process()
    {
        base.Process();
        World.SunLight.transform.localRotation = Quaternion.Euler(new Vector3(45.0f, 0, 0));
        if(this.docked)
        {
            ProcessDocked();
        }
        else
        {
            ProcessEntry();
        }
    }
    protected override void ProcessAudio()
    {
        // Boost fades from 1 to 0 over the first second of the mode, and the engine pitch drops
        // the same way, while the turbine stays at full.
        World.ValkyrieAudio.SetBoost(Mathf.Clamp(1.0f - ModeTime / 1.0f, 0, 1), 1.0f);
        World.ValkyrieAudio.SetTurbine(1.0f, 1.0f);
        World.ValkyrieAudio.SetEngine(1.0f, Mathf.Clamp(1.0f - ModeTime / 1.0f, 0, 1));
    }
    private void ProcessEntry()
    {
        if(World.Cooldown(ref World.LaunchTunnelLightChangeCooldown))
        {
            World.LaunchTunnelLightChangeCooldown = 0.1f;
            // The single lit bit moves down one place each 0.1 s and wraps to 32 after reaching 1
            // (32, 16, 8, 4, 2, 1, 32…). This runs in the opposite direction to the launch
            // sequence.
            World.LaunchTunnelLightState >>= 1;
            if(World.LaunchTunnelLightState <= 0)
            {
                World.LaunchTunnelLightState = 32;
            }
            World.LaunchTunnelLightsHandler.UpdateLights();
        }
        // Ambient sound fades linearly to silence over the first two seconds, for example to half
        // volume at one second.
        if(this.ModeTime <= 2)
        {
            World.SetAudioAmbientVolume(1 - (this.ModeTime / 2));
        }
        else
        {
            World.SetAudioAmbientVolume(0);
        }
        World.InputVelocityEnabled = true;
        // Past x = -4 the ship is inside. The doors close, the throttle is locked at zero, and
        // once the entry animation reaches its end the ship is placed at the docking spot and the
        // phase sequence starts.
        if(World.PlayerContainer.transform.position.x <= -4)
        {
            World.LaunchDoorUpper.transform.localPosition = new Vector3(0, 0, 0);
            World.LaunchDoorLower.transform.localPosition = new Vector3(0, 0, 0);
            World.InputVelocityEnabled = false;
            World.InputVelocity = 0;
            if(World.DockEntryAnimation.time >= World.DockEntryAnimation.duration)
            {
                World.PlayerContainer.transform.position = new Vector3(-4, -50, 0);
                World.PlayerContainer.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
                this.docked = true;
                this.dockedPhase = 0;
            }
        }
    }
    private void ProcessDocked()
    {
        if(World.Cooldown(ref this.dockedDelayCooldown))
        {
            // Phases advance only when the delay runs out. The changed flag compares against the
            // previous phase, so the first tick of a new phase can do one-time setup before the
            // per-tick award steps.
            this.dockedPhaseChanged = (this.lastDockedPhase != this.dockedPhase);
            this.lastDockedPhase = this.dockedPhase;
            switch(dockedPhase)
            {
                // A one-second pause before any bonus is counted.
                case 0:
                    this.dockedDelayCooldown = 1.0f;
                    this.dockedPhase = 1;
                    break;
                case 1:
                    if(this.dockedPhaseChanged)
                    {
                        // The bonus counts only pilots rescued beyond this level's stored record.
                        // With 3 rescued and a record of 1, two awards of 500 are given. When
                        // there is no bonus, the phase moves to 2 at once.
                        int bonus = World.StatPilotsRescued - World.GameState.PilotsRescuedByLevel[World.GameState.CurrentLevel];
                        if(bonus > 0)
                        {
                            this.bonusPointAwardCount = bonus;
                            World.ShowGoodMessage("Pilots Rescued Bonus");
                        }
                        else
                        {
                            this.dockedPhase = 2;
                        }
                    }
                    // One award is paid every 0.2 s with a sound, until the count reaches zero.
                    // Then there is a one-second pause before phase 2.
                    if(this.bonusPointAwardCount > 0)
                    {
                        Common.PlaySound(World.AudioBonusPoints);
                        World.AddScore(500);
                        --this.bonusPointAwardCount;
                        this.dockedDelayCooldown = 0.2f;
                    }
                    else
                    {
                        this.dockedDelayCooldown = 1.0f;
                        this.dockedPhase = 2;
                    }
                    break;
                case 2:
                    // The record is stored only when the level index is in range, which keeps
                    // writes within the array, and only ever rises.
                    if(World.GameState.CurrentLevel < World.GameState.PilotsRescuedByLevel.Length)
                    {
                        World.GameState.PilotsRescuedByLevel[World.GameState.CurrentLevel] = Mathf.Max(World.StatPilotsRescued, World.GameState.PilotsRescuedByLevel[World.GameState.CurrentLevel]);
                    }
                    World.GameState.Save();
                    if(World.GameState.CurrentLevel >= 0 && World.GameState.CurrentLevel < World.GameState.PilotsRescuedByLevel.Length)
                    {
                        // The level counts as completed when the stored record, just raised,
                        // reaches the level's required pilot count. Otherwise the player sees the
                        // tally and goes to DockedMode without the enemies bonus or a level
                        // change.
                        if(World.GameState.PilotsRescuedByLevel[World.GameState.CurrentLevel] >= Common.ByLevel(World.GameState.CurrentLevel, Common.PilotsNeeded))
                        {
                            World.ShowGoodMessage("Level " + World.GameState.CurrentLevel.ToString("d2") + " Completed!");
                            World.StopAllMusic();
                            Common.PlayMusic(World.AudioMusicLevelCompleted);
                            this.dockedDelayCooldown = 3.2f;
                            this.dockedPhase = 3;
                        }
                        else
                        {
                            World.ShowGoodMessage(string.Format("{0} of {1} Pilots Rescued!", World.StatPilotsRescued, Common.ByLevel(World.GameState.CurrentLevel, Common.PilotsNeeded)));
                            World.ActiveMode = new DockedMode(World);
                        }
                    }
                    else
                    {
                        World.ActiveMode = new DockedMode(World);
                    }
                    break;
                case 3:
                    if(this.dockedPhaseChanged)
                    {
                        // Every enemy destroyed this level is worth 400 points, paid on the same
                        // 0.2 s rhythm as the pilot bonus.
                        if(World.StatEnemiesDestroyed > 0)
                        {
                            this.bonusPointAwardCount = World.StatEnemiesDestroyed;
                            World.ShowGoodMessage("Enemies Destroyed Bonus");
                        }
                        else
                        {
                            this.dockedPhase = 4;
                        }
                    }
                    if(this.bonusPointAwardCount > 0)
                    {
                        Common.PlaySound(World.AudioBonusPoints);
                        World.AddScore(400);
                        --this.bonusPointAwardCount;
                        this.dockedDelayCooldown = 0.2f;
                    }
                    else
                    {
                        this.dockedDelayCooldown = 1.0f;
                        this.dockedPhase = 4;
                    }
                    break;
                case 4:
                    World.GameHighScores.PlayerBestHighScore = Mathf.Max(World.GameState.Score, World.GameHighScores.PlayerBestHighScore);
                    World.GameState.RankingLevel = Mathf.Max(World.GameState.CurrentLevel, World.GameState.RankingLevel);
                    // After a completed level, the next level becomes the lowest selectable one,
                    // and the highest becomes at least four above it, capped at 99. Completing
                    // level 10 with MaxLevel 12 gives MinLevel 11 and MaxLevel 14. Level 97 would
                    // give 101, which is capped to 99.
                    World.GameState.MinLevel = World.GameState.CurrentLevel + 1;
                    World.GameState.MaxLevel = Mathf.Max(World.GameState.MaxLevel, World.GameState.CurrentLevel + 4);
                    if(World.GameState.MaxLevel > 99)
                    {
                        World.GameState.MaxLevel = 99;
                    }
                    World.GameState.Save();
                    // Finishing level 99 ends the run and clears GameInProgress before the
                    // completion screen. Any lower level goes up to the next one.
                    if(World.GameState.CurrentLevel >= 99)
                    {
                        World.GameState.GameInProgress = false;
                        World.GameState.Save();
                        World.ActiveMode = new GameCompleteMode(World);
                    }
                    else
                    {
                        World.ActiveMode = new DockLevelChangeMode(World, DockLevelChangeDirection.Up, false, true);
                    }
                    break;
                // Any unknown phase goes back to the pilot bonus phase.
                default:
                    this.dockedPhase = 1;
                    break;
            }
        }
    }
}
