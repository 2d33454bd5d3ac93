/*
 * Plays a smoke burst once on every copy of the entity, using one shared random seed, then removes
 * itself about two seconds after Life runs out.
 */
using UnityEngine;
using System;

public class EntityTurretSmokeScript : WorldEntityBehaviour
{
	private bool particlesTriggered;

	public float Life = 15f;

	protected override void EntityStart()
	{
	}

	protected override void EntityUpdate()
	{
		if (!particlesTriggered)
		{
			// One seed for all nine transforms makes every copy of the smoke look the same.
			var randomSeed = (uint)UnityEngine.Random.Range(0, 65536);
			All(tf =>
			{
				tf.GetComponentsInChildren<ParticleSystem>()[0].randomSeed = randomSeed;
				tf.GetComponentsInChildren<ParticleSystem>()[0].Play();
			});
			particlesTriggered = true;
		}

		Life -= Time.deltaTime;
		// With the default Life of 15 the object lives about 17 seconds.
		if (Life <= -2f)
		{
			Destroy(gameObject);
		}
	}
}
