/*
 * Drives the Valkyrie's engine, boost, turbine, hiss and systems audio sources each frame from
 * normalized pitch and volume fields. Other code sets those fields through the Set methods or
 * Clear. Update then picks a mode: silenced, powering down, ramping up over 1.5 seconds after
 * SystemsOn turns true, or steady. Apply maps each value into a fixed pitch range and a volume
 * ceiling scaled by the world audio settings.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class ValkyrieAudioController : MonoBehaviour
{
    public WorldScript World;

    public bool Silent = false;

    public float EngineVolume = 0;
    public float EnginePitch = 1;

    public float TurbineVolume = 0;
    public float TurbinePitch = 1;

    public float BoostVolume = 0;
    public float BoostPitch = 1;

    public float HissVolume = 0;
    public float HissPitch = 1;

    /// <summary>
    /// Previous frame's SystemsOn, used to detect the off-to-on edge that starts the ramp.
    /// </summary>
    bool lastSystemsOn = false;
    public bool SystemsOn = false;
    public bool SystemsStartingUp = false;
    const float startingUpLength = 1.5f;
    float startingUpTime = 0;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (Silent)
        {
            // Apply takes pitch before volume, so this sets every volume to zero and every pitch
            // to the top of its range.
            Apply(1, 0, 1, 0, 1, 0, 1, 0, false);
        }
        else
        {
            if (!SystemsOn)
            {
                // Fades hiss, engine and turbine by 0.3 per second with no floor; Apply's Lerp
                // treats values below zero as the range bottom. Boost is left unchanged.
                SetHiss(HissVolume - 0.3f * Time.deltaTime, HissPitch - 0.3f * Time.deltaTime);
                SetEngine(EngineVolume - 0.3f * Time.deltaTime, EnginePitch - 0.3f * Time.deltaTime);
                SetTurbine(TurbineVolume - 0.3f * Time.deltaTime, TurbinePitch - 0.3f * Time.deltaTime);
            }
            else if (!lastSystemsOn)
            {
                // First frame after SystemsOn turns true: restart the ramp, which begins at zero.
                startingUpTime = 0;
                SystemsStartingUp = true;
            }
            else if (SystemsStartingUp)
            {
                startingUpTime += Time.deltaTime;

                if (startingUpTime > startingUpLength)
                    SystemsStartingUp = false;
            }

            lastSystemsOn = SystemsOn;

            // Turning systems off mid-ramp leaves SystemsStartingUp set with the time frozen, so
            // Apply keeps using that fraction until the next startup.
            if (SystemsStartingUp)
            {
                // Example: 0.75 s in, t is 0.5, so an EnginePitch of 1 passes 0.5, and Apply
                // yields pitch Lerp(0.8, 1.1, 0.5) = 0.95.
                float t = startingUpTime / startingUpLength;
                Apply(Mathf.Lerp(0, EnginePitch, t), Mathf.Lerp(0, EngineVolume, t), Mathf.Lerp(0, BoostPitch, t), Mathf.Lerp(0, BoostVolume, t), Mathf.Lerp(0, TurbinePitch, t), Mathf.Lerp(0, TurbineVolume, t), Mathf.Lerp(0, HissPitch, t), Mathf.Lerp(0, HissVolume, t), SystemsOn);
            }
            else
            {
                Apply(EnginePitch, EngineVolume, BoostPitch, BoostVolume, TurbinePitch, TurbineVolume, HissPitch, HissVolume, SystemsOn);
            }
        }
    }

    void Apply(float enginePitch, float engineVolume, float boostPitch, float boostVolume, float turbinePitch, float turbineVolume, float hissPitch, float hissVolume, bool systemsOn)
    {
        World.AudioValkyrieEngine.pitch = Mathf.Lerp(0.8f, 1.1f, enginePitch);
        // At full input, engine volume is 0.35 times the rumble and effects settings, clamped to
        // 0..1.
        World.AudioValkyrieEngine.volume = Mathf.Clamp(Mathf.Lerp(0.0f, 0.35f, engineVolume) * WorldSettings.Audio.EngineRumbleVolume * WorldSettings.Audio.SoundEffectsVolume, 0, 1);

        World.AudioValkyrieBoost.pitch = Mathf.Lerp(0.8f, 1.2f, boostPitch);
        World.AudioValkyrieBoost.volume = Mathf.Clamp(Mathf.Lerp(0.0f, 0.35f, boostVolume) * WorldSettings.Audio.SoundEffectsVolume, 0, 1);

        World.AudioValkyrieTurbine.pitch = Mathf.Lerp(0.7f, 1.0f, turbinePitch);
        // The second turbine runs 0.025 above the first and has the same volume.
        World.AudioValkyrieTurbine2.pitch = World.AudioValkyrieTurbine.pitch + 0.025f;
        
        World.AudioValkyrieTurbine.volume = Mathf.Clamp(Mathf.Lerp(0.0f, 0.05f, turbineVolume) * WorldSettings.Audio.EngineTurbineVolume * WorldSettings.Audio.SoundEffectsVolume, 0, 1);
        World.AudioValkyrieTurbine2.volume = Mathf.Clamp(Mathf.Lerp(0.0f, 0.05f, turbineVolume) * WorldSettings.Audio.EngineTurbineVolume * WorldSettings.Audio.SoundEffectsVolume, 0, 1);

        World.AudioValkyrieHiss.pitch = Mathf.Lerp(0.4f, 1.4f, hissPitch);
        World.AudioValkyrieHiss.volume = Mathf.Clamp(Mathf.Lerp(0.0f, 0.5f, hissVolume) * WorldSettings.Audio.EngineHissVolume * WorldSettings.Audio.SoundEffectsVolume, 0, 1);

        World.AudioValkyrieSystems.pitch = 1f;
        // The systems hum is 0.25 scaled by effects volume when on, and silent otherwise.
        World.AudioValkyrieSystems.volume = Mathf.Clamp(Mathf.Lerp(0.0f, 0.25f, systemsOn ? 1 : 0) * WorldSettings.Audio.SoundEffectsVolume, 0, 1);
    }

    public void SetHiss(float volume, float pitch)
    {
        HissPitch = pitch;
        HissVolume = volume;
    }

    public void SetEngine(float volume, float pitch)
    {
        EnginePitch = pitch;
        EngineVolume = volume;
    }

    public void SetTurbine(float volume, float pitch)
    {
        TurbinePitch = pitch;
        TurbineVolume = volume;
    }

    public void SetBoost(float volume, float pitch)
    {
        BoostPitch = pitch;
        BoostVolume = volume;
    }

    /// <summary>
    /// Resets to silent defaults with pitch inputs at 1 and turns systems off, so the next Update
    /// takes the powering-down branch.
    /// </summary>
    public void Clear()
    {
        EnginePitch = 1;
        EngineVolume = 0;
        TurbinePitch = 1;
        TurbineVolume = 0;
        BoostPitch = 1;
        BoostVolume = 0;
        HissPitch = 1;
        HissVolume = 0;
        SystemsOn = false;
    }
}
