/*
 * Draws a beam from Origin toward Target that stretches and flickers out over Life seconds, then
 * removes itself.
 */
using UnityEngine;

public class EntityLaserBeamScript : WorldEntityBehaviour
{
    public float Life = 0.5f;
    public AudioSource AudioLaserBeam;
    private float currentLife = 0.5f;
    public Vector3 Origin;
    public Vector3 Target;

    protected override void EntityStart()
    {
        currentLife = Life;
    }

    protected override void EntityUpdate()
    {
        currentLife -= Time.deltaTime;
        // Length factor is 2*(1 - min(1, currentLife/0.5)). With Life 0.5 the beam grows from
        // zero, spans the full Origin-Target distance at 0.25 seconds left, and reaches twice that
        // distance at the end. Alpha flickers between the remaining ratio and double it.
        Entity.ObjectC.localScale = new Vector3(1f, 1f, Vector3.Distance(Origin, Target) * ((1f - Mathf.Min(1f, currentLife / 0.5f)) * 2f));
        All((t) =>
        {
            foreach (Renderer r in t.GetComponentsInChildren<Renderer>())
            {
                Color col = r.material.color;
                col.a = (currentLife / 0.5f) + Mathf.Abs(Mathf.Sin(Time.time * 50f)) * (currentLife / 0.5f);
                r.material.SetColor("_Color", col);
            }
        }
        );
        if (currentLife <= 0f)
        {
            Destroy(gameObject);
            return;
        }
    }
}
