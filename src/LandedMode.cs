/*
 * Runs the ship while it is on the ground. Each frame it hands off to ManualMode if the ship is
 * destroyed. It handles the systems, takeoff, airlock and return-to-mothership inputs, and with
 * systems on it levels the ship, marks rescue targets and allows firing. Turning systems off
 * records the nearest populated ship; after 1.5 seconds it warns if there was none or if it lay
 * beyond World.ToWorldUnits(2000). Turning them on cancels that check and kills every pilot
 * entity. Systems, takeoff and airlock inputs are mutually exclusive per frame, checked in that
 * order.
 */
using UnityEngine;

public class LandedMode : AtmosphereMode
{
    #region Constructors

    public LandedMode(WorldScript world) : base(world)
    {
    }

    #endregion

    #region Fields

    /// <summary>
    /// Snapshot of the nearest populated ship and its range, taken when systems are turned off.
    /// </summary>
    EntityCrashedShipScript scanLastNearestShip;
    /// <summary>
    /// Starts at float.MaxValue until the first snapshot is taken.
    /// </summary>
    float scanLastNearestShipRange = float.MaxValue;
    bool scanForShip;
    /// <summary>
    /// Seconds until the pending scan result is shown.
    /// </summary>
    float scanShipCooldown;

    #endregion Fields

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

        // Disable normalized velocity because it messes with landed systems.
        World.InputVelocityEnabled = false;

        // Check scanner.
        if (scanForShip && World.Cooldown(ref scanShipCooldown))
        {
            scanForShip = false;

            if (scanLastNearestShip == null)
            {
                World.ShowBadMessage("Ship Off Scope");
            }
            else if (scanLastNearestShipRange > World.ToWorldUnits(2000))
            {
                World.ShowBadMessage("Pilot Too Far");
            }
        }

        // Activate/Deactivate systems.
        if (World.Inputs.Systems.PressedThisFrame)
        {
            bool success = true;
            // The airlock check blocks only switching systems on; switching them off always
            // succeeds.
            if (!World.ShipSystemsOn)
            {
                // Check that the airlock is closed.
                if (World.ShipAirlockOpen)
                {
                    World.ShowBadMessage("Airlock is Open");
                    success = false;
                }
            }

            if (success)
            {
                World.ShipSystemsOn = !World.ShipSystemsOn;

                if (World.ShipSystemsOn)
                {
                    World.ShowGoodMessage("Systems ON");
                    scanForShip = false;
                    // Sets each pilot entity's health to zero, then applies damage 1 with no
                    // source.
                    World.AllEntities<EntityPilotScript>(delegate (WorldEntity e, EntityPilotScript pilot)
                    {
                        pilot.Health = 0;
                        pilot.Damage(null, 1);
                    });
                }
                else
                {
                    World.ShowGoodMessage("Systems OFF");
                    scanLastNearestShip = World.NearestPopulatedShip;
                    scanLastNearestShipRange = World.NearestPopulatedShipRange;
                    scanForShip = true;
                    scanShipCooldown = 1.5f;
                }
            }
        }

        // Check for takeoff.
        else if (World.Inputs.Land.PressedThisFrame || (World.ShipSystemsOn && World.Inputs.ThrottleUp.PressedThisFrame))
        {
            if (World.ShipAirlockOpen)
            {
                World.ShowBadMessage("Airlock is open");
            }
            else if (!World.ShipSystemsOn)
            {
                World.ShowBadMessage("Systems are off");
            }
            else
            {
                World.ShowGoodMessage("Launching");
                Common.PlaySound(World.AudioLandingLaunch, 1);
                World.JitterShip(1f);
                World.ActiveMode = new LaunchingMode(World);
            }
        }

        // Toggle ship airlock.
        else if (World.Inputs.Airlock.PressedThisFrame)
        {
            // The airlock can be toggled only with systems off and no alien inside.
            if (World.ShipAlienInside)
            {
                World.ShowBadMessage("Airlock Jammed");
            }
            else if (World.ShipSystemsOn)
            {
                World.ShowBadMessage("Systems are ON");
            }
            else
            {
                // Airlock.
                World.ShipAirlockOpen = !World.ShipAirlockOpen;
                if (World.ShipAirlockOpen)
                {
                    Common.PlaySound(World.AudioShipAirlockOpen);
                    World.ShowGoodMessage("Airlock Opened");
                }
                else
                {
                    Common.PlaySound(World.AudioShipAirlockClosed);
                    World.ShowGoodMessage("Airlock Closed");
                }
            }
        }

        // Check for return to mothership.
        if (World.Inputs.ReturnToMothership.PressedThisFrame)
        {
            if (World.ReturnToMothership())
            {
                // Only alien pilots are killed, and only when ReturnToMothership returns true.
                World.AllEntities<EntityPilotScript>(delegate (WorldEntity e, EntityPilotScript pilot)
                {
                    if (pilot.PilotType == PilotType.Alien)
                    {
                        pilot.Health = 0;
                        pilot.Damage(null, 1);
                    }
                });
            }
        }

        if (World.ShipSystemsOn)
        {
            // Horizontal orientation control.
            World.InputYaw = World.Inputs.FlightControl.x * 2f;
            World.InputPitch = World.Inputs.FlightControl.y * 2f;

            // Landing orientation control.
            float pitchAxis = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.forward).y - World.PlayerContainer.transform.position.y;
            float rollAxis = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.right).y - World.PlayerContainer.transform.position.y;
            if (pitchAxis > 0)
            {
                World.InputPitch += pitchAxis * 4.0f;
            }
            else if (pitchAxis < 0)
            {
                World.InputPitch += pitchAxis * 4.0f;
            }

            if (rollAxis > 0)
            {
                World.InputRoll += -rollAxis * 2.0f;
            }
            else if (rollAxis < 0)
            {
                World.InputRoll += -rollAxis * 2.0f;
            }

            #region Crashed Ship Code

            World.AllEntities<EntityCrashedShipScript>(delegate (WorldEntity e, EntityCrashedShipScript crashedShip)
            {
                // Every crashed ship is reassigned each frame, so a ship that stops being nearest
                // or moves out of range loses its rescue flag.
                crashedShip.RescueTarget = crashedShip.NearestPopulatedShipToPlayer && (e.RelativePlayerDistance2D < World.ToWorldUnits(2000));
            });

            #endregion

            // Check for fire.
            if (World.Inputs.Fire.Pressed)
            {
                World.ShipFireWeapon();
            }
        }
    }

    #endregion Methods
}
