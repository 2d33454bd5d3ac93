/*
 * Lowers the ship to the ground automatically. Each frame it hands off to ManualMode if the ship
 * is destroyed, and gives reduced stick control. It nudges pitch and roll by a fixed 0.4 toward
 * level, holds a small forward velocity, and chooses a downward thrust that shrinks in steps as
 * ground distance falls. Land aborts to ManualMode. Touchdown at twice the minimum altitude
 * switches to LandedMode with a pitch kick, ship shake, impact sound and dust.
 */
using UnityEngine;

public class LandingMode : AtmosphereMode
{
    #region Constructors

    public LandingMode(WorldScript world) : base(world)
    {
    }

    #endregion

    #region Methods

    protected override void Process()
    {
        base.Process();

        // Check for ship destroyed.
        if (World.ShipDestroyed)
        {
            World.ActiveMode = new ManualMode(World);
            return;
        }

        // Enable normalized velocity because we are not in a navigation mode.
        World.InputVelocityEnabled = true;

        // Horizontal orientation control.
        World.InputYaw = World.Inputs.FlightControl.x * 0.75f;
        World.InputPitch = World.Inputs.FlightControl.y * 0.75f;

        // Landing orientation control.
        float pitchAxis = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.forward).y - World.PlayerContainer.transform.position.y;
        float rollAxis = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.right).y - World.PlayerContainer.transform.position.y;
        // The correction is a fixed step whatever the tilt; LandedMode instead scales it with the
        // tilt.
        if (pitchAxis > 0)
        {
            World.InputPitch += 0.4f;
        }
        else if (pitchAxis < 0)
        {
            World.InputPitch += -0.4f;
        }

        if (rollAxis > 0)
        {
            World.InputRoll += -0.4f;
        }
        else if (rollAxis < 0)
        {
            World.InputRoll += 0.4f;
        }

        // Reverse Thrust
        World.InputVelocity = 0.1f;

        // Vertical Thrust

        if (World.GroundDistance > 5.0f)
            World.InputVerticalThrust = -3.0f;
        else if (World.GroundDistance > 4.0f)
            World.InputVerticalThrust = -2.5f;
        else if (World.GroundDistance > 3.0f)
            World.InputVerticalThrust = -2.0f;
        else if (World.GroundDistance > 2.0f)
            World.InputVerticalThrust = -1.0f;
        else if (World.GroundDistance > 1.0f)
            World.InputVerticalThrust = -0.5f;
        else if (World.GroundDistance > 0.5f)
            World.InputVerticalThrust = -0.375f;
        else if (World.GroundDistance > 0.25f)
            World.InputVerticalThrust = -0.25f;
        else if (World.GroundDistance > 0.1f)
            World.InputVerticalThrust = -0.125f;
        else
            World.InputVerticalThrust = -0.0625f;

        // Check for abort.
        if (World.Inputs.Land.PressedThisFrame)
        {
            World.ActiveMode = new ManualMode(World);
            World.ShowGoodMessage("Landing Aborted");
        }

        // Check for return to mothership.
        if (World.Inputs.ReturnToMothership.PressedThisFrame)
        {
            World.ReturnToMothership();
        }

        // Check for touchdown.
        if (World.GroundDistance <= World.ShipMinimumAltitude * 2)
        {
            // The pitch kick scales with speed; at half of ShipMaxSpeed it adds 2.
            World.ShipActivePitch += 4 * (World.ShipVelocity / World.ShipMaxSpeed);
            World.ActiveMode = new LandedMode(World);
            World.ShowGoodMessage("Systems On");
            World.JitterShip(1f);
            Common.PlaySound(World.AudioLandingImpact, 1);
            // Dust is placed 0.2 below the player and restarted from time 0, so every touchdown
            // replays it in full.
            World.LandingDustParticles.transform.position = World.PlayerContainer.transform.position + new Vector3(0, -0.2f, 0);
            World.LandingDustParticles.GetComponent<ParticleSystem>().time = 0;
            World.LandingDustParticles.GetComponent<ParticleSystem>().Play();
        }

        // Check for fire.
        if (World.Inputs.Fire.Pressed)
        {
            World.ShipFireWeapon();
        }
    }

    #endregion Methods
}
