/*
 * Runs the launch sequence from the dock into a new level. Init resets the ship, level, time and
 * pilot stats, then starts terrain generation on a separate thread. Process shows "Stand by...",
 * cycles the tunnel lights, plays the startup sounds on a timeline, charges ship energy and slides
 * the doors open. It moves to LevelEntryMode only when both the exit animation has finished and
 * the thread has set terrainGenerated. The thread's result is applied to the scene here in
 * Process.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
public class DockExitMode : NonAtmosphereMode
{
    private bool startupSoundPlayed;
    private bool engineStartSoundPlayed;
    private bool launchDoorSoundPlayed;
    private bool standByShown;
    private bool terrainGenerated;
    private Thread terrainGeneratorThread;
    public DockExitMode(WorldScript world) : base(world)
    {
        // Nothing.
    }
    public override float PrimaryCameraClipFar => 1500.0f;
    public override bool AllowAdvanceTime => false;
    public override bool AllowAutoViewOverlayColor => false;
    public override bool AllowProcessShipControls => false;
    public override bool AllowShipJitter => true;
    protected override void Init()
    {
        base.Init();
        World.ClearShipMovement();
        World.InputVelocityEnabled = false;
        World.PlayerContainer.transform.position = new Vector3(-4, -50, 0);
        World.PlayerContainer.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
        World.LaunchDoorUpper.transform.localPosition = new Vector3(0, 0, 0);
        World.LaunchDoorLower.transform.localPosition = new Vector3(0, 0, 0);
        World.ClearLevel();
        World.ResetTime();
        World.AudioMusicTheme.Stop();
        World.PreparePilotStats();
        World.DockExitAnimation.enabled = true;
        World.DockExitAnimation.Stop();
        World.DockExitAnimation.time = 0;
        World.CockpitInstrumentsShieldsOverlay.GetComponent<Image>().color = World.CockpitOverlayColorNoDamage;
        World.ShipEnergy = 0.0f;
        terrainGenerated = false;
        // The generator is reset on this thread before the new thread starts. The flag is set only
        // after Generate returns, which keeps Process from applying half-built terrain.
        World.TerrainGen.Reset();
        terrainGeneratorThread = new Thread(delegate()
        {
            World.TerrainGen.Generate();
            terrainGenerated = true;
        });
        terrainGeneratorThread.Start();
    }
    public override void Enter()
    {
        base.Enter();
        World.DockExitAnimation.enabled = true;
        World.DockExitAnimation.Play();
        World.ClearShipMovement();
        World.InputVelocityEnabled = false;
        World.DockExitAnimation.GetComponent<CockpitViewOverlayScript>().Enabled = true;
    }
    public override void Exit()
    {
        base.Exit();
        World.DockExitAnimation.Pause();
        World.DockExitAnimation.enabled = false;
        World.DockExitAnimation.GetComponent<CockpitViewOverlayScript>().Enabled = false;
    }
    protected override void Process()
    {
        base.Process();
        if(!standByShown)
        {
            World.ShowGoodMessage("Stand by...");
            standByShown = true;
        }
        if(World.Cooldown(ref World.LaunchTunnelLightChangeCooldown))
        {
            World.LaunchTunnelLightChangeCooldown = 0.1f;
            // The lit bit moves up one place each 0.1 s and wraps to 1 once it would pass the last
            // light. With six lights this gives 1, 2, 4, 8, 16, 32, 1.
            World.LaunchTunnelLightState <<= 1;
            if(World.LaunchTunnelLightState >= (0x1 << World.LaunchTunnelLights.Length))
            {
                World.LaunchTunnelLightState = 1;
            }
            World.LaunchTunnelLightsHandler.UpdateLights();
        }
        World.SunLight.transform.rotation = Quaternion.Euler(new Vector3(45, 0, 0));
        if(this.ModeTime > 1)
        {
            if(!startupSoundPlayed)
            {
                Common.PlaySound(World.AudioShipStartupTone);
                startupSoundPlayed = true;
            }
            // Energy charges from empty to full between the first and third second, for example to
            // half at two seconds.
            World.ShipEnergy = World.ShipMaxEnergy * Mathf.Clamp((this.ModeTime - 1) / 2, 0, 1);
        }
        if(this.ModeTime > 1.5f && !engineStartSoundPlayed)
        {
            Common.PlaySound(World.AudioShipSystemsOn);
            engineStartSoundPlayed = true;
        }
        if(this.ModeTime > 2 && this.ModeTime < 5)
        {
            if(!launchDoorSoundPlayed)
            {
                Common.PlaySound(World.AudioLaunchDoorsOpen);
                launchDoorSoundPlayed = true;
            }
            // Between two and five seconds the doors slide apart at 0.5 units per second each,
            // about 1.5 units in all, depending on the frame timing.
            World.LaunchDoorUpper.transform.Translate(0, Time.deltaTime * 0.5f, 0);
            World.LaunchDoorLower.transform.Translate(0, -Time.deltaTime * 0.5f, 0);
        }
        // Even after the animation has ended, the mode keeps waiting here until the generator
        // thread has finished.
        if(World.DockExitAnimation.time >= World.DockExitAnimation.duration && terrainGenerated)
        {
            World.TerrainGen.ApplyTerrain(World.TerrainAll);
            World.Latitude = World.TerrainGen.Latitude;
            // The seed is shown as its upper and lower 16 bits in hex, so a seed of 0x12345678
            // shows as "1234-5678".
            World.CockpitTextSector.text = string.Format("{0:x4}-{1:x4}", (World.TerrainGen.Seed >> 16) & 0xFFFF, World.TerrainGen.Seed & 0xFFFF);
            World.PrepareLevel();
            World.ActiveMode = new LevelEntryMode(World);
        }
    }
    protected override void ProcessAudio()
    {
        // Nothing.
    }
}
