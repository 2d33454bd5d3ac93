/*
 * Moves a bolt forward each frame until its life runs out, it hits a damageable entity, or it
 * drops below the terrain. Each frame it first tests every other world entity against a collision
 * radius and damages each one inside it. It moves only if nothing was hit. A hit or terrain
 * contact creates a strike effect one step back along its path and destroys the bolt's entity.
 */
using System.Linq;

public class EntityLaserBoltScript: WorldEntityBehaviour
{
    public float Speed = 20f * 3f;
    public float Life = 3f;
    public float Damage = 100f;

    private float lastMoveDistance;

    protected override void EntityStart()
    {
        
    }

    protected override void EntityUpdate()
    {
        // Life counts down in seconds; at zero the game object is removed with no strike effect.
        Life -= UnityEngine.Time.deltaTime;
        if(Life <= 0)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }

        bool collided = false;
        // Snapshot of the entity list, so entities added or removed by damage calls do not disturb
        // the loop.
        var entities = World.Entities.ToArray();
        foreach(var entity in entities)
        {
            if (entity == Entity)
                continue;

            var damageable = entity.ObjectC.GetComponent<EntityDamageable>();

            // The radius is the last step length capped at Speed/20, but never below 1. With Speed
            // 60 and a 0.05 s frame (a 3 unit step): max(min(3, 3), 1) = 3.
            var collisionRadius = UnityEngine.Mathf.Max(
                UnityEngine.Mathf.Min(Speed/20, this.lastMoveDistance),
                1f); // 1 unit for terrain collisions

            var distance = UnityEngine.Mathf.Abs((entity.ObjectC.transform.position - Entity.ObjectC.transform.position).magnitude);
            // Every damageable entity in range is hit this frame, not just the first one.
            if(distance < collisionRadius && !entity.IsDestroyed() && damageable != null)
            {
                collided = true;
                damageable.Damage(Entity, Damage);
            }
        }

        if (!collided)
        {
            // The step length is stored for the next frame's collision radius.
            this.lastMoveDistance = Speed * UnityEngine.Time.deltaTime;
            transform.Translate(transform.forward * this.lastMoveDistance, UnityEngine.Space.World);
            transform.position = World.ClampVectorToWorld(transform.position);

            if (transform.position.y < World.TerrainMain.SampleHeight(transform.position))
            {
                World.CreateLaserStrike(transform.position - transform.forward * this.lastMoveDistance, UnityEngine.Quaternion.identity);

                Entity.Destroy();
                return;
            }
        }
        else
        {
            World.CreateLaserStrike(transform.position - transform.forward * Speed * UnityEngine.Time.deltaTime, UnityEngine.Quaternion.identity);

            Entity.Destroy();
            return;
        }
    }
}
