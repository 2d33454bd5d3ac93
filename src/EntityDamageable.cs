/*
 * Base for entities with health: Damage subtracts from Health and calls the overridable
 * EntityDestroyed whenever Health ends at or below zero.
 */
using UnityEngine;

public class EntityDamageable : WorldEntityBehaviour
{
    public float Health;

    public virtual void Damage(WorldEntity source, float damage)
    {
        Health -= damage;
        if (Health <= 0f)
        {
            EntityDestroyed();
        }
    }

    protected override void EntityStart()
    {
    }

    protected override void EntityUpdate()
    {
    }

    protected virtual void EntityDestroyed()
    {
    }
}
