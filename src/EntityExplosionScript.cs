/*
 * Plays an explosion once, fades its light, then removes itself.
 */
using UnityEngine;

public class EntityExplosionScript : WorldEntityBehaviour
{
    public float Life = 4f;
    public AudioSource AudioExplosion;
    private bool particlesTriggered;

    protected override void EntityStart()
    {
    }

    protected override void EntityUpdate()
    {
        if (!particlesTriggered)
        {
            // On the first update only, one random seed from 0 to 65535 is given to the first
            // particle system under each transform from All, and those systems are started.
            uint randomSeed = (uint)Random.Range(0, 0x10000);
            All((tf) =>
            {
                tf.GetComponentsInChildren<ParticleSystem>()[0].randomSeed = randomSeed;
                tf.GetComponentsInChildren<ParticleSystem>()[0].Play();
            }
            );
            particlesTriggered = true;
        }

        All((tf) =>
        {
            // Intensity is Life/2, falling from 2. The object is removed at Life -2, six seconds
            // after start with the default Life of 4.
            tf.GetComponentsInChildren<Light>()[0].intensity = Life / 2f;
        }
        );

        Life -= Time.deltaTime;
        if (Life <= -2f)
        {
            Destroy(gameObject);
            return;
        }
    }
}
