/*
 * Drives the ship each frame during atmospheric flight, either from player input or, when the game
 * state's DroidMode flag is set, from an autopilot. Process first awards flight score on a 1.0
 * cooldown. The droid branch then picks a target, aims and fires, steers round obstacles found by
 * a fan of line casts, and holds a random altitude, speed and heading. The manual branch maps
 * throttle, fire, land, return and stick input onto the World's Input* values. Both branches end
 * by clamping ShipVelocity when speed limits are on, and the droid fields at the bottom carry
 * autopilot state between frames.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ManualMode : AtmosphereMode
{
    public ManualMode(WorldScript world) : base(world) { }

    /// <summary>
    /// Terrain collision is allowed here, overriding the Mode default of false.
    /// </summary>
    public override bool AllowTerrainCollision => true;

    /// <summary>
    /// Timer for the flight-score award, set back to 1.0 each time World.Cooldown returns true for
    /// it.
    /// </summary>
    float shipFlightscoreCooldown = 0;

    /// <summary>
    /// Set by Enter when Fire is held on entry and cleared by Process on the first frame Fire is
    /// released; while set, manual firing is blocked.
    /// </summary>
    bool preventWeaponFireAfterMenu = false;

    public override void Enter()
    {
        base.Enter();
        Cursor.visible = false;

        // If fire button is depressed entering mode, prevent immediate weapon fire.
        // This handles cases where opening the options menu uses the same input
        //   as firing the weapon.
        if (World.Inputs.Fire.Pressed)
        {
            preventWeaponFireAfterMenu = true;
        }
    }

    protected override void Process()
    {
        base.Process();

        if (!World.Inputs.Fire.Pressed)
        {
            preventWeaponFireAfterMenu = false;
        }

        // One point is added per expiry of this timer, and only while the ship has energy and is
        // not destroyed.
        if (World.Cooldown(ref shipFlightscoreCooldown))
        {
            shipFlightscoreCooldown = 1.0f;

            if (World.ShipEnergy > 0.0f && !World.ShipDestroyed)
            {
               World.AddScore(1);
            }
        }




        // Set on every frame, before either branch writes InputVelocity.
        World.InputVelocityEnabled = true;







        // droid mode behaviour
        if(World.GameState.DroidMode)
        {
            // Each desire is re-rolled when its own timer returns true, and that timer is
            // re-rolled with it: altitude 8 to 22 every 5 to 10, speed 30 to 70 percent of
            // ShipMaxSpeed every 5 to 10, and direction (a yaw input from -2 to 2) every 2 to 5.
            if(World.Cooldown(ref droidChangeAltCooldown))
            {
                droidDesiredAltitude = Random.Range(8f, 22f);
                droidChangeAltCooldown = Random.Range(5f, 10f);
            }
            if(World.Cooldown(ref droidChangeSpeedCooldown))
            {
                droidDesiredSpeed = Random.Range(World.ShipMaxSpeed * .3f, World.ShipMaxSpeed * .7f);
                droidChangeSpeedCooldown = Random.Range(5f, 10f);
            }
            if(World.Cooldown(ref droidChangeDirectionCooldown))
            {
                droidDesiredDirection = Random.Range(-2f, 2f);
                droidChangeDirectionCooldown = Random.Range(2f, 5f);
            }

            // Attitude comes from the container's unit axes: upsideDown when the up vector points
            // below the horizon, sideways is the right vector's height (roll tilt), and pitch is
            // the forward vector's height, each between -1 and 1.
            bool upsideDown = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.up).y < World.PlayerContainer.transform.position.y;

            float sideways = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.right).y - World.PlayerContainer.transform.position.y;
            float pitch = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.forward).y - World.PlayerContainer.transform.position.y;

            World.InputVelocity = droidDesiredSpeed;

            // With no target, a saucer always wins and the first one returned is held for 10.
            // Otherwise the turret within 50 horizontal units with the smallest absolute angle
            // under 70 is held for 15; if none qualifies the target stays null and the next frame
            // tries again.
            if (droidCurrentTarget == null)
            {
                var saucers = World.GetEntityScripts<EntitySaucerScript>();
                if(saucers.Length > 0)
                {
                    droidCurrentTarget = saucers[0];
                    droidChangeTargetCooldown = 10f;
                }
                else
                {
                    WorldEntityBehaviour closestValidEnemy = null;
                    float closestEnemyAngle = float.MaxValue;

                    var possibleTargets = World.GetEntityScripts<EntityTurretScript>(t => t.Entity.RelativePlayerDistance2D < 50f);
                    foreach (var potentialTarget in possibleTargets)
                    {
                        float absAng = Mathf.Abs(potentialTarget.Entity.RelativePlayerToEntityAngle2D);
                        if(absAng < 70f && absAng < closestEnemyAngle)
                        {
                            closestValidEnemy = potentialTarget;
                            closestEnemyAngle = absAng;
                        }
                    }

                    if(closestValidEnemy != null)
                    {
                        droidChangeTargetCooldown = 15f;
                        droidCurrentTarget = closestValidEnemy;
                    }
                }
            }
            else if (World.Cooldown(ref droidChangeTargetCooldown) || 
                droidCurrentTarget.Entity.IsDestroyed() || 
                droidCurrentTarget.Entity.RelativePlayerDistance2D > 50f)
            {
                droidCurrentTarget = null;
            }
            else
            {
                // Aiming outside a dead band of plus or minus 1 gives a yaw input of 2 against the
                // sign of the angle, e.g. yaw -10 gives InputYaw 2.
                float yaw = droidCurrentTarget.Entity.RelativePlayerToEntityAngle2D;
                float targetPitch = droidCurrentTarget.Entity.RelativePlayerToEntityPitchAngle2D;

                if(yaw < -1)
                {
                    World.InputYaw = 2f;  
                }
                else if(yaw > 1)
                {
                    World.InputYaw = -2f;
                }
                else
                {
                    World.InputYaw = 0;
                }


                // Pitch toward the target the same way, but stop pushing once the forward height
                // passes plus or minus 0.3, so the chase never climbs or dives steeper than that.
                if (targetPitch < -1)
                {
                    if(pitch > -0.3f)
                    {
                        World.InputPitch = 2f;
                    }
                    else
                    {
                        World.InputPitch = 0f;
                    }
                }
                else if (targetPitch > 1)
                {
                    if(pitch < 0.3f)
                    {
                        World.InputPitch = -2f;
                    }
                    else
                    {
                        World.InputPitch = 0;
                    }

                }
                else
                {
                    World.InputPitch = 0f;
                }
               

                // Fire only when both angles are inside the window (4 for saucers, 2 for turrets)
                // and a line cast between the two positions hits nothing.
                float angRangeRequired = droidCurrentTarget is EntitySaucerScript ? 4f : 2f;
                float pitchAngRangeRequired = droidCurrentTarget is EntitySaucerScript ? 4f : 2f;
                bool enemyVisible = !Physics.Linecast(droidCurrentTarget.Entity.RelativePlayerPosition, droidCurrentTarget.Entity.Position + Vector3.up);
                if (Mathf.Abs(yaw) < angRangeRequired && Mathf.Abs(targetPitch) < pitchAngRangeRequired && enemyVisible)
                {

                    World.ShipFireWeapon();
                }
            }

            // Obstacle scan of nine 15-unit line casts in the horizontal plane around the camera's
            // forward. Angles are -45 + 90*i/9, so they run from -45 to 35 in steps of 10 and the
            // middle index 4 lies at -5. A ray that hits nothing leaves a null collider in its
            // RaycastHit.
            float scanAngle = 90f;
            RaycastHit[] scans = new RaycastHit[9];
            for (int i = 0; i < scans.Length; i++)
            {
                float rayAngle = -(scanAngle / 2) + scanAngle * ((float)i / (float)scans.Length);
                Vector3 targetPosition = World.PlayerPosition + (Quaternion.Euler(0, rayAngle, 0) * World.PlayerCamera.transform.forward).normalized * 15f;
                Physics.Linecast(World.PlayerPosition, targetPosition, out var hit);
                scans[i] = hit;
            }
            int midIndex = scans.Length/2;
            var forwardScan = scans[midIndex];
            bool fullyClear = true;
            bool fullyBlocked = true;
            bool veryClose = false;
            // fullyClear holds only if no ray hit, and fullyBlocked only if every ray hit.
            for(int i = 0; i < scans.Length; i++)
            {
                fullyClear &= scans[i].collider == null;
                fullyBlocked &= scans[i].collider != null;
            }

            // When the forward ray hits, a hit closer than 6 or a fully blocked fan arms a 0.5
            // forced climb, and the ship turns toward the nearer side that has a clear ray.
            if(forwardScan.collider != null)
            {
                if(forwardScan.distance < 6f)
                {
                    veryClose = true;
                }

                if(fullyBlocked || veryClose)
                {
                    droidForceClimbCooldown = 0.5f;
                }

                bool leftClear = false;
                bool rightClear = false;
                int leftClearStep = int.MaxValue;
                int rightClearStep = int.MaxValue;

                // Steps count outward from the ray next to the middle, so step 0 is index 3 on the
                // left or 5 on the right. The side with the smaller step wins: -2 yaws toward
                // lower indices and 2 toward higher. On a tie, or with no gap, yaw is zeroed only
                // when there is no target; otherwise the aiming yaw stands.
                for(int i = midIndex-1; i >=0; i--)
                {
                    if(scans[i].collider ==null)
                    {
                        leftClear = true;
                        leftClearStep = midIndex-1-i;
                        break;
                    }
                }

                for(int i = midIndex+1; i < scans.Length; i++)
                {
                    if(scans[i].collider ==null)
                    {
                        rightClear = true;
                        rightClearStep = i-(midIndex+1);
                        break;
                    }
                }

                if(leftClear && leftClearStep < rightClearStep)
                {
                    World.InputYaw = -2f;
                }
                else if(rightClear && rightClearStep < leftClearStep)
                {
                    World.InputYaw = 2f;
                }
                else if(droidCurrentTarget == null)
                {
                    World.InputYaw = 0f;
                }



                // Bank into the turn with a quarter of the yaw input at opposite sign, e.g. yaw 2
                // gives roll -0.5.
                World.InputRoll = -(World.InputYaw * 0.25f);
            }
            else if(fullyClear)
            {
                if(droidCurrentTarget == null)
                {
                    World.InputYaw = droidDesiredDirection;
                }
            }

            // Roll back toward level whenever the right axis is tilted by more than 0.05 in
            // height, overriding the bank set above.
            if (upsideDown)
            {
                if (sideways > 0.05f)
                {
                    World.InputRoll = -1.5f;
                }
                else if (sideways < -0.05f)
                {
                    World.InputRoll = 1.5f;
                }
            }
            else
            {
                if (sideways > 0.05f)
                {
                    World.InputRoll = -1.5f;
                }
                else if (sideways < -0.05f)
                {
                    World.InputRoll = 1.5f;
                }
            }

            // Altitude hold applies only without a target and when the fan is not fully blocked.
            // Outside a band of plus or minus 1 around droidDesiredAltitude, a fixed pitch input
            // of plus or minus 2 is held until the forward height passes 0.15 the other way.
            // Inside the band the input is pitch*4, e.g. a forward height of 0.1 gives 0.4, and
            // below 0.01 it is zero.
            if(!fullyBlocked)
            {
                if(droidCurrentTarget == null)
                {
                    if (World.PlayerPosition.y > droidDesiredAltitude + 1)
                    {
                        if (pitch > -0.15f)
                        {
                            World.InputPitch = 2f;
                        }
                        else
                        {
                            World.InputPitch = 0;
                        }
                    }
                    else if (World.PlayerPosition.y < droidDesiredAltitude - 1)
                    {
                        if (pitch < 0.15f)
                        {
                            World.InputPitch = -2f;
                        }
                        else
                        {
                            World.InputPitch = 0;
                        }
                    }
                    else
                    {
                        if (pitch > 0.01f)
                        {
                            World.InputPitch = Mathf.Abs(pitch) / 1f * 4f;
                        }
                        else if(pitch < -0.01f)
                        {
                            World.InputPitch = -(Mathf.Abs(pitch) / 1f * 4f);
                        }
                        else
                        {
                            World.InputPitch = 0f;
                        }
                    }
                }
            }
            // While the forced-climb timer has not run out, a pitch input of -2 overrides every
            // pitch input set above.
            if(!World.Cooldown(ref droidForceClimbCooldown))
            {
                World.InputPitch = -2f;
            }


        }
        else
        {
            // A throttle axis maps -1..1 linearly onto 0..ShipMaxSpeed, so 0 gives half speed.
            // ThrottleUp and ThrottleDown override it: with speed limits on they jump to the
            // limit, and with limits off they step one unit from the current velocity. With
            // neither a button nor the axis, the current velocity is held.
            if (!World.ShipDestroyed)
            {
                if (World.Inputs.UseThrottleAxis)
                {
                    World.InputVelocity = (World.Inputs.ThrottleAxis + 1) / 2 * World.ShipMaxSpeed;
                }

                if (World.Inputs.ThrottleUp.Pressed)
                {
                    World.InputVelocity = World.EnableShipSpeedLimits
                        ? World.ShipMaxSpeed
                        : World.ShipVelocity + 1;
                }
                else if (World.Inputs.ThrottleDown.Pressed)
                {
                    World.InputVelocity = World.EnableShipSpeedLimits
                        ? 0f
                        : World.ShipVelocity - 1;
                }
                else if (!World.Inputs.UseThrottleAxis)
                {
                    World.InputVelocity = World.ShipVelocity;
                }
            }

            if (!World.ShipDestroyed)
            {
                if (World.Inputs.Fire.Pressed && !preventWeaponFireAfterMenu)
                {
                    World.ShipFireWeapon();
                }

                // Landing is refused above a camera height of 15; otherwise control passes to
                // LandingMode by replacing World.ActiveMode.
                if (World.Inputs.Land.PressedThisFrame)
                {
                    if (World.RelativeCameraHeight > 15.0f)
                    {
                        World.ShowBadMessage("** TOO HIGH **");
                    }
                    else
                    {
                        World.ShowGoodMessage("Now Landing...");
                        World.ActiveMode = new LandingMode(World);
                    }
                }

                if (World.Inputs.ReturnToMothership.PressedThisFrame)
                {
                    World.ReturnToMothership();
                }



                // Stick x and y scale to yaw and pitch inputs of up to plus or minus 2, with a
                // quarter-size opposite roll as bank.
                World.InputYaw = World.Inputs.FlightControl.x * 2.0f;
                World.InputRoll = -(World.InputYaw * 0.25f);
                World.InputPitch = World.Inputs.FlightControl.y * 2.0f;

                if (World.InputYaw == 0)
                {
                    // used to resync the roll when the player is not turning
                    bool upsideDown = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.up).y < World.PlayerContainer.transform.position.y;

                    float sideways = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.right).y - World.PlayerContainer.transform.position.y;

                    if (upsideDown)
                    {
                        if (sideways > 0.05f)
                        {
                            World.InputRoll = -1.5f;
                        }
                        else if (sideways < -0.05f)
                        {
                            World.InputRoll = 1.5f;
                        }
                    }
                    else
                    {
                        if (sideways > 0.05f)
                        {
                            World.InputRoll = -1.5f;
                        }
                        else if(sideways < -0.05f)
                        {
                            World.InputRoll = 1.5f;
                        }
                    }
                }




                // Random roll jitter of up to plus or minus windFactor, scaled from 0.5 at
                // standstill to 1.0 at ShipMaxSpeed, e.g. half speed gives up to 0.75 either way.
                float windFactor = 1;
                World.InputRoll += Random.Range(-windFactor, windFactor) * (0.5f + World.ShipVelocity / World.ShipMaxSpeed * 0.5f);
            }

            // With terrain collision on, the container is pinned back to
            // Common.ManualModeMaximumAltitude whenever it rises above it; x and z are kept.
            if (World.EnableTerrainCollision && World.PlayerPosition.y > Common.ManualModeMaximumAltitude)
            {
                World.PlayerContainer.transform.position = new Vector3(
                    World.PlayerPosition.x,
                    Common.ManualModeMaximumAltitude,
                    World.PlayerPosition.z);
            }
        }

        // Runs after both branches, keeping ShipVelocity within ShipMinSpeed..ShipMaxSpeed while
        // limits are enabled.
        if (World.EnableShipSpeedLimits)
        {
            if (World.ShipVelocity >= World.ShipMaxSpeed)
            {
                World.ShipVelocity = World.ShipMaxSpeed;
            }
            else if (World.ShipVelocity <= World.ShipMinSpeed)
            {
                World.ShipVelocity = World.ShipMinSpeed;
            }
        }
    }

    /// <summary>
    /// Autopilot state kept across frames. Until the first re-rolls, the altitude is 15, the speed
    /// 1 and the direction -1; altitude and speed first re-roll after 7 and direction after 8.
    /// </summary>
    float droidChangeTargetCooldown = 0;
    float droidForceClimbCooldown = 0;
    WorldEntityBehaviour droidCurrentTarget = null;

    float droidDesiredDirection = -1f;
    float droidDesiredAltitude = 15f;
    float droidDesiredSpeed = 1f;
    float droidChangeAltCooldown = 7f;
    float droidChangeSpeedCooldown = 7f;
    float droidChangeDirectionCooldown = 8f;
}
