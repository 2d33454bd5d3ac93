/*
 * Drives a pilot, ace or alien figure that walks toward the landed player ship, then either boards
 * through the open airlock or knocks at it. An alien instead appears and bashes the screen. Each
 * frame EntityUpdate hides the model when it is far away, then Process runs the approach only
 * while the ship is in LandedMode with systems off and the figure is in range. Reaching the ship
 * hands control to the arrive sequence, whose knocks, footsteps and glass hits are paced by
 * World.Cooldown timers. Boarding or death updates score, energy, messages and the active mode.
 */
using System;
using UnityEngine;

public class EntityPilotScript: EntityDamageable
{
    public PilotType PilotType = PilotType.Pilot;

    public bool ArrivedAtPlayerShip = false;
    public bool AlienShown = false;

    private float alienShownTime = 0;
    /// <summary>
    /// Knocks left in the current sequence; when it reaches zero it is rerolled to 4 or 5, because
    /// the int Range excludes its maximum.
    /// </summary>
    private int knockCount = 5;
    /// <summary>
    /// Footsteps before boarding; reset to 4 whenever the airlock is found closed during arrival.
    /// </summary>
    private int airlockStepCount = 4;
    private readonly float worldStepDelay = 0.3f;
    /// <summary>
    /// These timers are passed by ref to World.Cooldown, and the code treats a true result as
    /// ready; each one is reset after its action fires.
    /// </summary>
    private float knockSequenceCooldown = 0;
    /// <summary>
    /// Completed knock sequences. A pilot or ace dies when this reaches 9; an alien appears once it
    /// reaches alienKnockSequenceCount.
    /// </summary>
    private int knockSequenceIndex = 0;
    private float knockCooldown = 0;
    private float airlockStepCooldown = 0;
    private float worldStepCooldown = 0;
    /// <summary>
    /// EntityStart sets this to 0, so an alien skips knocking and goes straight to its appearance
    /// timer.
    /// </summary>
    private int alienKnockSequenceCount = 1;
    private float alienShowCooldown = 4;
    private float alienBashScreenCooldown = 0.5f;
    /// <summary>
    /// Glass hits left before the screen breaks; rolled per level in EntityStart.
    /// </summary>
    private int alienBashScreenRemaining = 0;

    /// <summary>
    /// True while approaching; used to restart the footstep timer on the first frame of each
    /// approach.
    /// </summary>
    private bool running;

    protected override void EntityStart()
    {
        Health = 1;
        // Int Range excludes the maximum, so the roll runs from the level minimum to one below the
        // level maximum.
        this.alienBashScreenRemaining = UnityEngine.Random.Range(Common.ByLevel<int>(World.GameState.CurrentLevel, Common.AlienReactHitsMin), Common.ByLevel<int>(World.GameState.CurrentLevel, Common.AlienReactHitsMax));

        this.alienShowCooldown= UnityEngine.Random.Range(1f, 5f);

        this.alienKnockSequenceCount = 0;
        // Delay of 1 to 5 seconds before the first knock sequence.
        this.knockSequenceCooldown = UnityEngine.Random.Range(1f, 5f);

        switch(PilotType)
        {
            case PilotType.Pilot:
                All(t =>
                {
                    t.Find("Pilot Model").Find("Pilot").gameObject.SetActive(true);
                    t.Find("Pilot Model").Find("Alien").gameObject.SetActive(false);
                    t.Find("Pilot Model").Find("Ace").gameObject.SetActive(false);
                });
                break;
            case PilotType.Ace:
                All(t =>
                {
                    t.Find("Pilot Model").Find("Pilot").gameObject.SetActive(false);
                    t.Find("Pilot Model").Find("Alien").gameObject.SetActive(false);
                    t.Find("Pilot Model").Find("Ace").gameObject.SetActive(true);
                });
                break;
            case PilotType.Alien:
                // A roll at or under the level's green helmet chance shows the Alien model.
                // Otherwise the alien shows the Pilot model.
                var alienIsGreen = UnityEngine.Random.Range(0f, 1f) <= Common.ByLevel<float>(World.GameState.CurrentLevel, Common.AlienChanceGreenHelmet);

                All(t =>
                {
                    t.Find("Pilot Model").Find("Pilot").gameObject.SetActive(!alienIsGreen);
                    t.Find("Pilot Model").Find("Alien").gameObject.SetActive(alienIsGreen);
                    t.Find("Pilot Model").Find("Ace").gameObject.SetActive(false);
                });
                break;
        }
    }

    protected override void EntityUpdate()
    {
        UpdateVisibility();

        Process();
    }

    protected override void EntityDestroyed()
    {
        base.EntityDestroyed();

        // Killing an alien awards score and may place a replacement crashed ship. Killing a pilot
        // or ace only shows a bad message. Both cases switch to PilotKilledMode and pass it the
        // current mode.
        if(PilotType == PilotType.Alien)
        {
            UnityEngine.Debug.Log($"Player killed Alien at {Entity.ObjectC.transform.position}");
            if (World.AllowNewPilotSpawns)
            {
                World.PlaceNewCrashedShip(true, PilotType.Pilot);
            }

            World.AddScore(100);
            World.StatEnemiesDestroyed += 1;
            World.ShowGoodMessage("Alien Killed");

            // Stops the alien sounds started when it appeared at the screen.
            World.AudioAlienMuttering.Stop();
            World.AudioAlienSnarl.Stop();

            World.ActiveMode = new PilotKilledMode(World, World.ActiveMode, this);
            return;
        }
        else
        {
            UnityEngine.Debug.Log($"Player killed Pilot at {Entity.ObjectC.transform.position}");

            World.ShowBadMessage("Pilot Killed!");

            World.ActiveMode = new PilotKilledMode(World, World.ActiveMode, this);
        }


    }

    public void EnableAnimator()
    {
        // All three model variants are set together, regardless of which one is active.
        All(t =>
        {
            t.Find("Pilot Model").Find("Pilot").gameObject.GetComponent<Animator>().enabled = true;
            t.Find("Pilot Model").Find("Alien").gameObject.GetComponent<Animator>().enabled = true;
            t.Find("Pilot Model").Find("Ace").gameObject.GetComponent<Animator>().enabled = true;
        });
    }

    public void DisableAnimator()
    {
        All(t =>
        {
            t.Find("Pilot Model").Find("Pilot").gameObject.GetComponent<Animator>().enabled = false;
            t.Find("Pilot Model").Find("Alien").gameObject.GetComponent<Animator>().enabled = false;
            t.Find("Pilot Model").Find("Ace").gameObject.GetComponent<Animator>().enabled = false;
        });
    }

    private void UpdateVisibility()
    {
        // The model is hidden beyond ToWorldUnits(2000) of 2D distance, the same range that gates
        // the approach.
        if(Entity.RelativePlayerDistance2D < World.ToWorldUnits(2000))
        {
            All(t =>
            {
                t.Find("Pilot Model").gameObject.SetActive(true);
            });
        }
        else
        {
            All(t =>
            {
                t.Find("Pilot Model").gameObject.SetActive(false);
            });
        }

    }

    private void Process()
    {
        // Outside these conditions, running is cleared so the footstep timer restarts on the next
        // approach, and the figure shows on the viewscreen again.
        if(World.ActiveMode.GetType() == typeof(LandedMode) && !World.ShipSystemsOn &&
            Entity.RelativePlayerDistance2D < World.ToWorldUnits(2000))
        {
            ProcessApproach();
        }
        else
        {
            running = false;
            Entity.ViewscreenVisible = true;
        }

        // The look target uses the figure's own height, so the model turns only around its
        // vertical axis.
        var lookTargetPosition = new Vector3(World.PlayerPosition.x, transform.position.y, World.PlayerPosition.z);
        All(t =>
        {
            t.Find("Pilot Model").LookAt(lookTargetPosition);
        });
    }

    private void ProcessApproach()
    {
        Entity.ViewscreenVisible = false;
        if (!running)
        {
            running = true;
            // The first frame of an approach primes the footstep timer with the 0.3 s step delay.
            worldStepCooldown = worldStepDelay;
        }

        // Within one world unit the figure counts as at the ship. All models are hidden, and from
        // then on the arrive sequence runs each frame with no further movement.
        if (Entity.RelativePlayerDistance2D < World.ToWorldUnits(1))
        {
            ArrivedAtPlayerShip = true;
            All(t =>
            {
                t.Find("Pilot Model").Find("Pilot").gameObject.SetActive(false);
                t.Find("Pilot Model").Find("Alien").gameObject.SetActive(false);
                t.Find("Pilot Model").Find("Ace").gameObject.SetActive(false);
            });

            ProcessArriveSequence();

            return;
        }

        // Walk speed is 0.25 up to 500 m, then rises by 2 per 1500 world units beyond that. At
        // ToWorldUnits(2000) it reaches 0.25 + 1500/1500 × 2 = 2.25.
        var walkSpeed = 0.25f + (World.ToMetres(Entity.RelativePlayerDistance2D) > 500 ? ((Entity.RelativePlayerDistance2D - World.ToWorldUnits(500)) / World.ToWorldUnits(1500) * 2) : 0);
        // Movement is on the flat XZ plane toward the player; the height is then sampled from the
        // terrain so the figure stays on the ground.
        var nextPosition = World.ClampVectorToWorld(UnityEngine.Vector3.MoveTowards(
            new Vector3(Entity.ObjectC.transform.position.x, 0, Entity.ObjectC.transform.position.z),
            new Vector3(Entity.RelativePlayerPosition.x, 0, Entity.RelativePlayerPosition.z), 
            walkSpeed * UnityEngine.Time.deltaTime));
        nextPosition.y = World.TerrainMain.SampleHeight(new Vector3(nextPosition.x, 0, nextPosition.z));

        // Footsteps play only beyond 10 units. Volume and low-pass cutoff both fall linearly to
        // zero at 2000 units; at 1000 units the volume is 0.5 and the cutoff 11050 Hz.
        if (Entity.RelativePlayerDistance2D > World.ToWorldUnits(10))
        {
            if (World.Cooldown(ref worldStepCooldown))
            {
                var worldStepVolume = UnityEngine.Mathf.Clamp((1f - ((Entity.RelativePlayerDistance2D) / World.ToWorldUnits(2000))), 0f, 1f);
                var worldStepCutoff = UnityEngine.Mathf.Clamp((1f - ((Entity.RelativePlayerDistance2D) / World.ToWorldUnits(2000))), 0f, 1f) * 22100f;

                var audioSource = World.AudioPilotWorldStep[UnityEngine.Random.Range(0, World.AudioPilotWorldStep.Length)];
                audioSource.GetComponent<AudioLowPassFilter>().cutoffFrequency = worldStepCutoff;
                Common.PlaySound(audioSource, worldStepVolume);
                worldStepCooldown = worldStepDelay;
            }
        }

        // The position is written only while the entity still exists.
        if (!Entity.IsDestroyed())
        {
            Entity.ObjectC.transform.position = nextPosition;
            Entity.UpdatePositions();
        }
    }

    private void ProcessArriveSequence()
    {      
        // Boarding needs the airlock open and no alien shown; once an alien has appeared it stays
        // at the screen.
        if(World.ShipAirlockOpen && !AlienShown)
        {
            ProcessAirlockEnterSequence();
            return;
        }

        ProcessAirlockClosedSequence();
    }

    private void ProcessAirlockEnterSequence()
    {
        if (World.Cooldown(ref airlockStepCooldown))
        {
            Common.PlaySound(World.AudioPilotAirlockStep);

            // Four footsteps about half a second apart, then the airlock closes and the figure
            // boards.
            airlockStepCount--;
            if(airlockStepCount == 0)
            {
                Common.PlaySound(World.AudioShipAirlockClosed);

                World.ShipAirlockOpen = false;

                // An alien sets ShipAlienInside. A pilot adds energy (1000 for an ace, 500
                // otherwise, capped at ShipMaxEnergy) and score.
                if (PilotType == PilotType.Alien)
                {
                    UnityEngine.Debug.Log("Alien entered player ship");

                    World.ShipAlienInside = true;
                    World.ShowBadMessage("Alien in Ship!");

                    Common.PlaySound(World.AudioShipHitByLaser);
                }
                else
                {
                    UnityEngine.Debug.Log("Pilot entered player ship");

                    World.ShowGoodMessage("Pilot rescued!");

                    if (PilotType == PilotType.Ace)
                    {
                        World.ShipEnergy += 1000;
                    }
                    else
                    {
                        World.ShipEnergy += 500;
                    }

                    if (World.ShipEnergy > World.ShipMaxEnergy)
                    {
                        World.ShipEnergy = World.ShipMaxEnergy;
                    }

                    World.StatPilotsRescued += 1;

                    if (PilotType == PilotType.Ace)
                    {
                        World.AddScore(2000);
                    }
                    else
                    {
                        World.AddScore(200);
                    }

                    // Mothership arrival is scheduled once, after more than half the needed pilots
                    // are rescued. With 10 needed, integer 10/2 = 5, so the 6th rescue starts a 4
                    // to 10 second cooldown.
                    if (!World.WorldMothershipAvailable && !World.WorldMothershipArriving && World.StatPilotsRescued > World.WorldPilotsNeededCount / 2)
                    {
                        World.WorldMothershipArriving = true;
                        World.WorldMothershipArriveCooldown = UnityEngine.Random.Range(4f, 10f);
                    }
                }

                // Counts crashed ships still holding a figure; a replacement is placed only if
                // fewer than WorldPilotKeepCount remain and new spawns are allowed.
                var spawnedPilotCount = 0;
                World.AllEntities<EntityCrashedShipScript>((entity,crashedShip) =>
                {
                    if (crashedShip.Populated != PilotType.None)
                        ++spawnedPilotCount;
                });
                
                if(spawnedPilotCount < World.WorldPilotKeepCount)
                {
                    if (World.AllowNewPilotSpawns)
                    {
                        UnityEngine.Debug.Log("Spawning new crashed ship");
                        World.PlaceNewCrashedShip(true, PilotType.Pilot);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Not spawning crashed ship after rescue: New pilot spawns disallowed");
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("Not spawning crashed ship after rescue: Sufficient pilots are already spawned");
                }

                Entity.Destroy();
                return;
            }

            // Next footstep in 0.45 to 0.55 seconds.
            airlockStepCooldown = 0.5f + UnityEngine.Random.Range(-0.05f, 0.05f);
        }
    }

    private void ProcessAirlockClosedSequence()
    {
        // Reset
        airlockStepCount = 4;

        // An alien knocks its set number of sequences, waits alienShowCooldown, then appears and
        // bashes the glass every half second. When its rolled hits run out, the mode becomes
        // ShipGlassBrokenMode.
        if (PilotType == PilotType.Alien)
        {
            if (AlienShown)
            {
                // Muttering fades in over one second from the appearance time, scaled by the sound
                // effects volume.
                World.AudioAlienMuttering.volume = UnityEngine.Mathf.Clamp(UnityEngine.Time.time - this.alienShownTime, 0f, 1f) * WorldSettings.Audio.SoundEffectsVolume;

                if (World.Cooldown(ref alienBashScreenCooldown))
                {
                    Common.PlaySound(World.AudioAlienGlassHit);
                    World.JitterShip(0.5f);

                    this.alienBashScreenRemaining--;

                    this.alienBashScreenCooldown = 0.5f;
                    if (this.alienBashScreenRemaining <= 0)
                    {
                        World.ActiveMode = new ShipGlassBrokenMode(World);
                        return;
                    }
                }
            }
            else if (knockSequenceIndex >= alienKnockSequenceCount)
            {
                if (World.Cooldown(ref alienShowCooldown))
                {
                    AlienShown = true;

                    this.alienShownTime = UnityEngine.Time.time;

                    // Restarts the alien animation and jump from the beginning, and starts the
                    // muttering at zero volume for the fade-in above.
                    World.AlienModel.GetComponent<Animator>().enabled = true;
                    World.AlienModel.GetComponent<Animator>().playbackTime = 0;
                    World.AlienModel.GetComponent<Animator>().speed = 0.66f;
                    World.AlienJumpAnimation.time = 0;
                    World.AlienJumpAnimation.Play();
                    World.AlienGroup.SetActive(true);
                    World.AudioAlienMuttering.volume = 0;
                    World.AudioAlienMuttering.Play();

                    Common.PlaySound(World.AudioAlienJump, 1f);
                    Common.PlaySound(World.AudioAlienSnarl, 1f);

                    return;
                }
            }
            else if (World.Cooldown(ref knockSequenceCooldown))
            {
                ProcessKnockSequence();
                return;
            }
        }
        else
        {
            // A pilot or ace keeps knocking; when the sequence timer fires with nine sequences
            // done, the figure is destroyed.
            if (World.Cooldown(ref knockSequenceCooldown))
            {
                if (knockSequenceIndex == 9)
                {
                    World.ShowBadMessage("Pilot Killed!");
                    Entity.Destroy();
                    return;
                }
                else
                {
                    ProcessKnockSequence();
                    return;
                }
            }

        }
    }

    /// <summary>
    /// Runs while the sequence timer reports ready. It plays one knock per knockCooldown, and after
    /// the last knock of a sequence it sets a 2.5 s pause before the next sequence.
    /// </summary>
    private void ProcessKnockSequence()
    {
        if (World.Cooldown(ref knockCooldown))
        {
            Common.PlaySound(World.AudioPilotKnock);

            knockCount--;

            if(knockCount == 0)
            {
                knockSequenceCooldown = 2.5f;
                knockSequenceIndex++;

                knockCount = UnityEngine.Random.Range(4, 6);
            }

            // Knocks are 0.4 s apart for the first four sequences, then 0.1 s slower per sequence
            // after index 3, plus jitter of -0.02 to 0.05. At index 6 the gap is 0.7 s before
            // jitter.
            knockCooldown = (knockSequenceIndex < 4 ? 0.4f : 0.4f + ((knockSequenceIndex - 3) * 0.1f)) + UnityEngine.Random.Range(-0.02f, 0.05f);
        }
    }

    protected override void EntityPause()
    {
        base.EntityPause();

        // Silences the muttering while paused; the next closed-airlock update sets the volume
        // again.
        if (AlienShown)
            World.AudioAlienMuttering.volume = 0f;
    }
}
