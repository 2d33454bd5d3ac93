/*
 * Moves a spinning bolt straight ahead each frame and damages every other damageable entity within
 * a small radius. A hit, or passing below the terrain, ends it with a laser strike; running out of
 * Life or passing 150 units of travel removes it without a strike.
 */
using UnityEngine;

public class EntityAMBBoltScript : WorldEntityBehaviour
{
    public float Speed = 60f;
    public float Life = 3f;
    public float Damage = 100f;
    private float lastMoveDistance;
    private float totalMoveDistance;
    private bool destroy;

    protected override void EntityStart()
    {
    }

    protected override void EntityUpdate()
    {
        // A hit or ground contact only sets this flag, and the entity is destroyed on the
        // following update.
        if (destroy)
        {
            Entity.Destroy();
            return;
        }

        Life -= Time.deltaTime;
        if (Life <= 0f || totalMoveDistance > 150f)
        {
            Destroy(gameObject);
            return;
        }

        bool hit = false;

        foreach (WorldEntity entity in World.Entities.ToArray())
        {
            if (entity != Entity)
            {
                if (!entity.IsDestroyed() && entity.ObjectC.GetComponent<EntityDamageable>() != null)
                {
                    // The radius is the last step length, capped at Speed/20 and kept at least 1.
                    // With Speed 60, a 3-unit step (20 frames per second) gives 3, and a 1-unit
                    // step gives 1.
                    var collisionRadius = Mathf.Max(Mathf.Min(Speed / 20f, lastMoveDistance), 1f);
                    if (Vector3.Distance(entity.ObjectC.transform.position, Entity.ObjectC.transform.position) < collisionRadius)
                    {
                        hit = true;
                        entity.ObjectC.GetComponent<EntityDamageable>().Damage(Entity, Damage);
                    }
                }
            }
        }

        if (hit == false)
        {
            lastMoveDistance = (Speed) * Time.deltaTime;
            totalMoveDistance += lastMoveDistance;
            transform.Translate(transform.forward * lastMoveDistance, Space.World);
            transform.Rotate(new Vector3(0f, 0f, 720f * Time.deltaTime));
            transform.position = World.ClampVectorToWorld(transform.position);
            if (transform.position.y < World.TerrainMain.SampleHeight(transform.position))
            {
                // The strike and the splash are placed one step back along forward, where the bolt
                // was before it went underground.
                Vector3 contactPoint = transform.position - (transform.forward * lastMoveDistance);
                World.CreateLaserStrike(contactPoint, Quaternion.identity);
                World.SplashDamage(Entity, contactPoint, 10000f, 2f);
                destroy = true;
            }
        }
        else
        {
            World.CreateLaserStrike(transform.position - (transform.forward * Speed * Time.deltaTime), Quaternion.identity);
            destroy = true;
        }
    }
}
