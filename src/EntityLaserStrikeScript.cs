/*
 * Plays a laser strike's particle burst once with a random seed shared across all copies, fades
 * its light as Life drains, and destroys itself once Life reaches -2.
 */
using UnityEngine;

public class EntityLaserStrikeScript: WorldEntityBehaviour
{
    public float Life = 2f;

    private bool particlesTriggered;

    protected override void EntityStart()
    {

    }

    protected override void EntityUpdate()
    {
        if (!particlesTriggered)
        {
            var randomSeed = (uint)UnityEngine.Random.Range(0, 0x10000);
            All(tf =>
            {
                tf.GetComponentsInChildren<ParticleSystem>()[0].randomSeed = randomSeed;
                tf.GetComponentsInChildren<ParticleSystem>()[0].Play();
            });

            particlesTriggered = true;
        }

        All(tf =>
        {
            // Intensity Life/2 runs from 1 at the start to 0 after two seconds, then goes negative
            // until destruction at Life -2.
            tf.GetComponentsInChildren<Light>()[0].intensity = Life / 2;
        });
        Life -= UnityEngine.Time.deltaTime;

        if (Life <= -2)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
    }
}
