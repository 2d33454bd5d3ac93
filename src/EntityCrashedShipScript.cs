/*
 * Drives a crashed ship that may hold a pilot. While it is populated, it blinks its marker and
 * pulses a beacon light. When the player has landed with ship systems off, it releases its
 * occupant as a pilot marker, sometimes upgraded to the ace. An emptied ship later removes itself
 * and may place a new populated ship.
 */
using UnityEngine;

public class EntityCrashedShipScript : EntityDamageable
{
    public PilotType Populated = PilotType.Pilot;
    public bool NearestPopulatedShipToPlayer;
    public bool RescueTarget;
    public float PilotExitCooldown = 1f;
    private float beaconLightTimeOffset;
    private float beaconLightFreqOffset;
    private float beaconLightIntensity;

    private bool expiring;
    private float expiringCooldown;

    protected override void EntityStart()
    {
        Health = 500f;
        beaconLightTimeOffset = Random.Range(-0.5f, 0.5f);
        beaconLightFreqOffset = Random.Range(-0.1f, 0.1f);
    }

    protected override void EntityUpdate()
    {
        Entity.MarkerC.gameObject.SetActive((Populated != PilotType.None) ? World.IsBlink(2f, 0.7f) : false);

        bool beaconLight = (Populated != PilotType.None) && World.IsBlink(beaconLightTimeOffset, 2f + beaconLightFreqOffset, 0.3f);
        // The light rises at 20 per second, falls at 12 per second, and is clamped to 0-1. At 60
        // frames per second, a value of 0.2 reaches 1 after three frames of rising.
        if (beaconLight && beaconLightIntensity < 1f)
        {
            beaconLightIntensity += Time.deltaTime * 20f;
        }
        else if (!beaconLight && beaconLightIntensity > 0f)
        {
            beaconLightIntensity -= Time.deltaTime * 12f;
        }
        beaconLightIntensity = Mathf.Clamp(beaconLightIntensity, 0f, 1f);
        bool showShipModel = Entity.RelativePlayerDistance2D < 20f;
        All((tf) =>
        {
            tf.Find("Ship Model").gameObject.SetActive(showShipModel);
            tf.Find("Beacon Container").Find("Light").GetComponent<Light>().intensity = beaconLightIntensity * 1.5f;

        }
        );

        if (Populated == PilotType.None)
        {
            // An empty ship flagged as expiring is removed only once World.Cooldown on
            // expiringCooldown returns true and the player is more than 20 units away in 2D.
            if (expiring && World.Cooldown(ref expiringCooldown) && Entity.RelativePlayerDistance2D > 20f)
            {
                Debug.Log("Expired empty crashed ship at " + Entity.Position);
                Entity.Destroy();

                if (World.AllowNewPilotSpawns)
                {
                    World.PlaceNewCrashedShip(true, PilotType.Pilot);
                }
            }
        }
        else
        {
            expiring = false;
        }

        // When any of these conditions fails, PilotExitCooldown is put back to 1, so the wait
        // starts over.
        if (RescueTarget && Populated != PilotType.None && World.ActiveMode.GetType() == typeof(LandedMode) && !World.ShipSystemsOn)
        {
            if (World.Cooldown(ref PilotExitCooldown))
            {
                RescueTarget = false;

                // Rescues are allowed while fewer than 20 pilots have been rescued beyond the
                // count stored for the current level.
                if (World.StatPilotsRescued - World.GameState.PilotsRescuedByLevel[World.GameState.CurrentLevel] < 20)
                {
                    // Only a plain pilot can become the ace, at most once per level. The chance is
                    // 1 in 32, since integer Range draws 0-31.
                    if (Populated == PilotType.Pilot && Extensions.IndexInArray(World.GameState.AceFoundByLevel, World.GameState.CurrentLevel) && !World.GameState.AceFoundByLevel[World.GameState.CurrentLevel]
                        && UnityEngine.Random.Range(0, 32) == 16)
                    {
                        Populated = PilotType.Ace;
                        World.GameState.AceFoundByLevel[World.GameState.CurrentLevel] = true;
                    }

                    switch (Populated)
                    {
                        case PilotType.Pilot:
                        case PilotType.Alien:
                            World.ShowGoodMessage("Pilot In Range");
                            break;
                        case PilotType.Ace:
                            World.ShowGoodMessage("It's the Ace!");
                            break;
                    }

                    World.CreatePilotMarker(Entity.Position, Populated);
                    // The pilot leaves as a marker, and the ship becomes empty so it cannot
                    // release again; once the player is away it expires.
                    Populated = PilotType.None;
                    expiring = true;
                }
                else
                {
                    World.ShowBadMessage("Ship Hold Full");
                }
            }
        }
        else
        {
            PilotExitCooldown = 1f;
        }
    }

    protected override void EntityDestroyed()
    {
        base.EntityDestroyed();

        World.SplashDamage(Entity, Entity.ObjectC.transform.position, 1000f, 1f);
        World.CreateExplosion(Entity.ObjectC.transform.position, Quaternion.identity);

        // Populated is read at destruction time, so a ship that has already released its pilot
        // counts as empty.
        if (Populated == PilotType.None)
        {
            Debug.Log(string.Format("Player destroyed empty crashed ship at {0}", Entity.ObjectC.transform.position));
            World.ShowGoodMessage("Crashed Ship Destroyed");
        }
        else
        {
            Debug.Log(string.Format("Player killed Pilot in crashed ship at {0}", Entity.ObjectC.transform.position));
            World.ShowBadMessage("Pilot Killed!");
            Common.PlaySound(World.AudioShipHitByLaser);
        }

        Entity.Destroy();
    }
}
