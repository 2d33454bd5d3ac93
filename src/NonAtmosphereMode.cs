/*
 * Base for modes outside the atmosphere. Enter shows the cockpit, hides the title and options
 * panels, the terrain and the world entities, turns off the sun light and fog, blackens the sky
 * materials and makes the star box opaque. Process reapplies the sky, fog and star box settings
 * every frame.
 */
using UnityEngine;

public abstract class NonAtmosphereMode : Mode
{
    public NonAtmosphereMode(WorldScript world) : base(world) { }

    public override void Enter()
    {
        base.Enter();
        Cursor.visible = false;

        World.Cockpit.SetActive(true);
        World.CockpitCanvas.gameObject.SetActive(true);

        World.TitlePanel.gameObject.SetActive(false);
        World.OptionsPanel.gameObject.SetActive(false);

        World.TerrainGroup.SetActive(false);
        World.WorldEntityGroup.SetActive(false);

        World.SunLight.GetComponent<Light>().enabled = false;
        World.Skybox.GetComponent<Renderer>().material.SetColor("_Color", Color.black);
        World.SkySphere.GetComponent<Renderer>().material.SetColor("_Color", Color.black);
        World.SkySphereSunGlow.GetComponent<Renderer>().material.SetColor("_Color", Color.black);

        RenderSettings.fog = false;
        RenderSettings.fogColor = Color.black;

        Color starboxColor = World.Starbox.GetComponent<Renderer>().material.color;
        starboxColor.a = 1.0f;
        World.Starbox.GetComponent<Renderer>().material.SetColor("_Color", starboxColor);
    }

    /// <summary>
    /// Reapplying these each frame keeps the sky black, fog off and the star box opaque even if
    /// they change between frames.
    /// </summary>
    protected override void Process()
    {
        World.Skybox.GetComponent<Renderer>().material.SetColor("_Color", Color.black);
        World.SkySphere.GetComponent<Renderer>().material.SetColor("_Color", Color.black);
        RenderSettings.fog = false;
        RenderSettings.fogColor = Color.black;

        Color starboxColor = World.Starbox.GetComponent<Renderer>().material.color;
        starboxColor.a = 1.0f;
        World.Starbox.GetComponent<Renderer>().material.SetColor("_Color", starboxColor);
    }
}
