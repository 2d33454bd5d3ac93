/*
 * Plays a short kill effect for a pilot entity and then returns to lastMode. Enter freezes either
 * the alien or the pilot animation and plays a sound. Process flickers random emission colors on
 * the matching materials until a 1.5 cooldown runs out, then destroys the entity and switches
 * mode. Exit restores the animator and turns the emission off.
 */
using UnityEngine;

public class PilotKilledMode : AtmosphereMode {
    private Mode lastMode;
    private EntityPilotScript pilotEntity;
    private float cooldown = 1.5f;

    /// <summary>
    /// Sets the interval between color changes, counted in the same units as cooldown.
    /// </summary>
    private const float colorTime = 0.025f;
    private float colorCooldown = colorTime;

    public PilotKilledMode(WorldScript world, Mode lastMode, EntityPilotScript pilotEntity) : base(world) {
        this.lastMode = lastMode;
        this.pilotEntity = pilotEntity;
    }

    public override bool AllowProcessShipControls => false;

    public override void Enter() {
        base.Enter();

        // AlienShown picks which model the effect acts on. Process and Exit test the same flag, so
        // all three act on the same material set.
        if(pilotEntity.AlienShown) {
            World.AlienGroup.SetActive(true);
            World.AlienJumpAnimation.Stop();
            World.AlienModel.GetComponent<Animator>().enabled = false;
        } else {
            pilotEntity.DisableAnimator();
        }

        Common.PlaySound(World.AudioAlienKilled, 1f);
    }
    public override void Exit() {
        base.Exit();

        if(pilotEntity.AlienShown) {
            World.AlienModel.GetComponent<Animator>().enabled = true;
            foreach(Material material in World.AlienSkinMaterials) {
                material.DisableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", Color.black);
            }
        } else {
            foreach(Material material in World.PilotHelmetMaterials) {
                material.DisableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", Color.black);
            }
        }
    }
    protected override void Process() {
        base.Process();

        if(World.Cooldown(ref colorCooldown)) {
            if(pilotEntity.AlienShown) {
                // Each channel starts at 0.25, so a flash never comes close to black.
                Color color = new Color(Random.Range(0.25f, 1f), Random.Range(0.25f, 1f), Random.Range(0.25f, 1f));
                foreach(Material material in World.AlienSkinMaterials) {
                    material.EnableKeyword("_EMISSION");
                    material.SetColor("_EmissionColor", color);
                }
            } else {
                Color color = new Color(Random.Range(0.25f, 1f), Random.Range(0.25f, 1f), Random.Range(0.25f, 1f));
                foreach(Material material in World.PilotHelmetMaterials) {
                    material.EnableKeyword("_EMISSION");
                    material.SetColor("_EmissionColor", color);
                }
            }

            // Rearms the interval for the next color change.
            colorCooldown = colorTime;
        }

        if(World.Cooldown(ref cooldown)) {
            // Hides the alien group whichever model was used, then resumes the mode that was
            // active before the kill.
            pilotEntity.Entity.Destroy();
            World.AlienGroup.SetActive(false);
            World.ActiveMode = lastMode;
        }
    }
}
