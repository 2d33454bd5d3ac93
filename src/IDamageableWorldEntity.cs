/// <summary>
/// Entities that report a float health and take damage from a source entity.
/// </summary>
public interface IDamageableWorldEntity
{
    public float GetHealth();
    public float Damage(WorldEntity source, float damage);
}
