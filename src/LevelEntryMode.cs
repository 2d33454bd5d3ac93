/*
 * Runs the descent into a level. Init places the player container at a random spot 160 units up,
 * pitched down 45 degrees with a random heading. Each Process call sets the ship's speed from its
 * current altitude, tints the cockpit overlay with the sky colour, adds random roll and allows
 * only damped stick input. It switches to ManualMode below height 28.
 */
using System;
using UnityEngine;

public class LevelEntryMode : AtmosphereMode
{
    public LevelEntryMode(WorldScript world) : base(world)
    {
    }


    public override bool AllowAutoViewOverlayColor => false;


    protected override void Init()
    {
        base.Init();

        World.PlayerContainer.transform.position = new Vector3(UnityEngine.Random.Range(-100f, 100f), 160f, UnityEngine.Random.Range(-100f, 100f));
        World.PlayerContainer.transform.rotation = Quaternion.Euler(45, UnityEngine.Random.Range(0f, 360f), 0f);
    }

    public override void Enter()
    {
        base.Enter();

        World.InputVelocityEnabled = true;
        // Speed falls with altitude. At y = 160: (160 − 30) / 160 = 0.8125, × 8 = 6.5, plus 0.5
        // gives 7 × ShipMaxSpeed. At y = 30 it is half of ShipMaxSpeed.
        World.ShipVelocity = World.ShipMaxSpeed / 2 + World.ShipMaxSpeed * (8f * ((World.PlayerContainer.transform.position.y - 30f) / 160f));
    }

    protected override void Process()
    {
        base.Process();

        World.CockpitViewExternalOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r, World.SkyColor.g, World.SkyColor.b, 0.65f);

        World.InputVelocityEnabled = true;
        // This is recomputed every frame, so the ship slows as it descends.
        World.ShipVelocity = World.ShipMaxSpeed / 2 + World.ShipMaxSpeed * (8f * ((World.PlayerContainer.transform.position.y - 30f) / 160f));

        // No return follows the mode change, so the roll and stick lines below still run this
        // frame.
        if (World.PlayerContainer.transform.position.y < 28f)
        {
            World.ShowGoodMessage("Welcome to Fractalus");

            World.ActiveMode = new ManualMode(World);
        }

        // Add some random rolls as we come in
        float maxRoll = 0.25f;
        // The roll is added to the existing InputRoll rather than assigned. Its scale grows with
        // speed: at 7 × max speed the factor is 0.5 + 3.5 = 4.
        World.InputRoll += UnityEngine.Random.Range(-maxRoll, maxRoll) * (0.5f + (World.ShipVelocity / World.ShipMaxSpeed * 0.5f));

        World.InputYaw = World.Inputs.FlightControl.x * 0.2f;
        World.InputPitch = World.Inputs.FlightControl.y * 0.1f;
    }


    protected override void ProcessAudio()
    {
        base.ProcessAudio();
    }

}
