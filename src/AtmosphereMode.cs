/*
 * Keeps the sky, sun, fog, stars and ship sounds in step with the world's time of day while the
 * ship is flying inside a level's atmosphere. Enter turns on the cockpit, terrain and entities,
 * hides the title and options panels, and applies the sky colours once. Process then reapplies
 * those colours and turns the sky every frame. ProcessAudio mixes the hiss, engine and turbine
 * loops from the ship's speed, its nose angle and whether it has crashed or been destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public abstract class AtmosphereMode : Mode
{
    public AtmosphereMode(WorldScript world) : base(world)
    {
        // Nothing.
    }
    public override bool AllowShipJitter => true;
    public override bool IsInAtmosphere => true;
    public override bool IsInLevel => true;
    /// <summary>
    /// The sky colour, fog and star alpha are applied here as well as in Process, so the first
    /// frame in this mode already looks right.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        Cursor.visible = false;
        World.Cockpit.SetActive(true);
        World.CockpitCanvas.gameObject.SetActive(true);
        World.TitlePanel.gameObject.SetActive(false);
        World.OptionsPanel.gameObject.SetActive(false);
        World.TerrainGroup.SetActive(true);
        World.WorldEntityGroup.SetActive(true);
        World.SunLight.GetComponent<Light>().enabled = true;
        World.Skybox.GetComponent<Renderer>().material.SetColor("_Color", World.SkyColor);
        World.SkySphere.GetComponent<Renderer>().material.SetColor("_Color", World.SkyColor);
        World.SkySphereSunGlow.GetComponent<Renderer>().material.SetColor("_Color", World.SkyColor);
        RenderSettings.fogColor = World.SkyColor;
        RenderSettings.fog = World.EnableFog;
        // Only the alpha of the starbox colour changes; its RGB is read back and kept, so
        // World.StarAlpha alone controls star visibility.
        Color starboxColor = World.Starbox.GetComponent<Renderer>().material.color;
        starboxColor.a = World.StarAlpha;
        World.Starbox.GetComponent<Renderer>().material.SetColor("_Color", starboxColor);
    }
    protected override void Process()
    {
        World.Skybox.GetComponent<Renderer>().material.SetColor("_Color", World.SkyColor);
        World.SkySphere.GetComponent<Renderer>().material.SetColor("_Color", World.SkyColor);
        World.SkySphereSunGlow.GetComponent<Renderer>().material.SetColor("_Color", World.SkyColor);
        RenderSettings.fogColor = World.SkyColor;
        RenderSettings.fog = World.EnableFog;
        Color starboxColor = World.Starbox.GetComponent<Renderer>().material.color;
        starboxColor.a = World.StarAlpha;
        World.Starbox.GetComponent<Renderer>().material.SetColor("_Color", starboxColor);
        // The fraction of the day that has passed sets the skybox pitch. At progress 0 the pitch
        // is -90°, and at 0.25 it is -(90 + 90) = -180°, so the sky turns one full circle per
        // DayLength. The sky container is first rolled by -Latitude, which tilts that circle.
        float dayProgress = World.TimeOfDay / World.DayLength;
        World.SkyContainer.transform.localRotation = Quaternion.Euler(0, 0, -World.Latitude);
        World.Skybox.transform.localRotation = Quaternion.Euler(-(dayProgress * 360.0f + 90.0f), 0, 0);
        // The starbox, sun glow and sun light copy the skybox rotation, so stars, glow and
        // lighting stay lined up with the sky. The glow then gets an extra -90° about X on top.
        World.Starbox.transform.localRotation = World.Skybox.transform.localRotation;
        World.SkySphereSunGlow.transform.localRotation = World.Skybox.transform.localRotation;
        World.SkySphereSunGlow.transform.Rotate(new Vector3(-90, 0, 0));
        World.SunLight.transform.rotation = World.Skybox.transform.rotation;
    }
    protected override void ProcessAudio()
    {
        // Ambient sound plays at full volume only while World.IsInAtmosphere() is true and is
        // muted otherwise.
        World.SetAudioAmbientVolume(World.IsInAtmosphere() ? 1.0f : 0.0f);
        if(World.ShipSystemsOn)
        {
            World.ValkyrieAudio.SystemsOn = true;
            // Speed as a fraction of top speed. It drives both volume and pitch below, for example
            // 0.5 at half speed.
            float shipVelocityLerp = World.ShipVelocity / World.ShipMaxSpeed;
            if(World.ShipCrashed)
            {
                World.ValkyrieAudio.SetHiss(0, 0);
                World.ValkyrieAudio.SetEngine(0, 0);
                World.ValkyrieAudio.SetTurbine(0, 0);
            }
            else if(World.ShipDestroyed)
            {
                // A destroyed ship gets a new random volume on every frame, scaled by speed, so
                // all three loops sputter at a fixed low pitch.
                float volume = (World.ShipVelocity / World.ShipMaxSpeed) * 0.75f * UnityEngine.Random.Range(0.0f, 1.0f);
                float pitch = 0.75f;
                World.ValkyrieAudio.SetHiss(volume, pitch);
                World.ValkyrieAudio.SetEngine(volume, pitch);
                World.ValkyrieAudio.SetTurbine(volume, pitch);
            }
            else
            {
                // This reduces to the Y component of the ship's forward vector, between -1 and 1.
                // Nose up gives a positive value, which lowers each pitch by up to 1/8. At half
                // speed with a level nose, the hiss plays at 0.375 volume and 0.4 pitch, and the
                // engine at 0.7 and 0.7.
                float forwardSlope = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.forward).y - World.PlayerContainer.transform.position.y;
                World.ValkyrieAudio.SetHiss(shipVelocityLerp * 0.75f, (shipVelocityLerp * 0.8f) - (forwardSlope / 8.0f));
                World.ValkyrieAudio.SetEngine(0.5f + (shipVelocityLerp * 0.4f), (0.5f + shipVelocityLerp * 0.4f) - (forwardSlope / 8.0f));
                World.ValkyrieAudio.SetTurbine(0.7f + (shipVelocityLerp * 0.2f), 0.5f + (shipVelocityLerp * 0.4f) - (forwardSlope / 8.0f));
            }
        }
        else
        {
            World.ValkyrieAudio.SystemsOn = false;
        }
    }
}
