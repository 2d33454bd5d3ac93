/*
 * Runs a short take-off phase. Each Process call passes scaled stick input, fire and
 * return-to-mothership requests through to the world, ramps the commanded speed up from zero and
 * holds half vertical thrust. It hands control to ManualMode once the ship is more than 1 unit
 * above ground or 1.5 seconds have passed, and at once if the ship is destroyed.
 */
using UnityEngine;

public class LaunchingMode : AtmosphereMode
{
    private float timeTaken;

    public LaunchingMode(WorldScript world) : base(world)
    {
    }

    protected override void Process()
    {
        base.Process();

        if(World.ShipDestroyed)
        { 
            World.ActiveMode = new ManualMode(World);
            return;
        }

        World.InputVelocityEnabled = true;
        World.InputYaw = World.Inputs.FlightControl.x * 0.75f;
        World.InputPitch = World.Inputs.FlightControl.y * 0.75f;
        // The ramp reaches full minimum speed at 3 seconds, but the mode exits after 1.5 seconds,
        // so it commands at most about half: timeTaken 1.5 gives 0.5 × ShipMinSpeed.
        World.InputVelocity = Mathf.Min(1f, timeTaken / 3f) * World.ShipMinSpeed;
        World.InputVerticalThrust = 0.5f;

        // The timer advances after it is used, so the first frame commands zero speed.
        timeTaken += Time.deltaTime;

        if (World.Inputs.Fire.Pressed)
            World.ShipFireWeapon();

        if (World.Inputs.ReturnToMothership.PressedThisFrame)
            World.ReturnToMothership();

        if(World.GroundDistance > 1 || timeTaken > 1.5f)
        {
            World.ShowGoodMessage("Manual Control");

            World.ActiveMode = new ManualMode(World);
        }
    }
}
