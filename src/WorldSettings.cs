/*
 * Keeps graphics and audio settings in Unity PlayerPrefs under fixed string keys. Each property
 * getter returns the stored value, or a built-in default when the key is absent. Each setter
 * writes straight back to PlayerPrefs. Defaults writes some settings back to themselves so their
 * keys exist on storage.
 */
using UnityEngine;

public static class WorldSettings
{
    /// <summary>
    /// Each assignment reads through the getter, which gives the stored value or the default, and
    /// writes that value back. A missing key therefore becomes stored with its default, and a
    /// present key is rewritten unchanged.
    /// </summary>
    public static void Defaults()
    {
        // Preserve setting, rather than overriding everything
        Graphics.Dust = Graphics.Dust;
        Graphics.CockpitMotion = Graphics.CockpitMotion;
        Graphics.CockpitVisible = Graphics.CockpitVisible;
        Graphics.HudStyle = Graphics.HudStyle;

        Audio.MasterVolume = Audio.MasterVolume;
        Audio.MusicVolume = Audio.MusicVolume;
        Audio.SoundEffectsVolume = Audio.SoundEffectsVolume;

        // Flushes the values just written to PlayerPrefs storage.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// PlayerPrefs has no bool type, so these flags are stored as ints, 1 for true and 0 for false.
    /// An unset key defaults to 1, so each flag starts out on.
    /// </summary>
    public static class Graphics
    {
        public static bool Dust
        {
            // Only a stored 1 reads as true; any other int, such as 2, reads as false.
            get => PlayerPrefs.GetInt("Graphics_Dust", 1) == 1;
            set => PlayerPrefs.SetInt("Graphics_Dust", value ? 1 : 0);
        }

        public static bool CockpitMotion
        {
            get => PlayerPrefs.GetInt("Graphics_CockpitMotion", 1) == 1;
            set => PlayerPrefs.SetInt("Graphics_CockpitMotion", value ? 1 : 0);
        }

        public static bool CockpitVisible
        {
            get => PlayerPrefs.GetInt("Graphics_CockpitVisible", 1) == 1;
            set => PlayerPrefs.SetInt("Graphics_CockpitVisible", value ? 1 : 0);
        }

        public static string HudStyle
        {
            // Reading is delegated to Common.GetMappedSetting, which is given the style list, the
            // key and the default.
            get => Common.GetMappedSetting(Common.HudStyles, "Graphics_HudStyle", Common.HudStyleDefault);
            // The raw string is stored without being checked against Common.HudStyles.
            set => PlayerPrefs.SetString("Graphics_HudStyle", value);
        }
    }

    public static class Audio
    {
        public static float MasterVolume
        {
            // Master volume defaults to 0.7 when unset, while every other volume here defaults to
            // 1.0.
            get => PlayerPrefs.GetFloat("Audio_MasterVolume", 0.7f);
            // The setter clamps the value into 0..1, so 1.3 is stored as 1 and -0.2 as 0. The
            // getter does not clamp.
            set => PlayerPrefs.SetFloat("Audio_MasterVolume", Mathf.Clamp(value, 0, 1));
        }

        public static float MusicVolume
        {
            get => PlayerPrefs.GetFloat("Audio_MusicVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_MusicVolume", Mathf.Clamp(value, 0, 1));
        }

        public static float SoundEffectsVolume
        {
            get => PlayerPrefs.GetFloat("Audio_SoundEffectsVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_SoundEffectsVolume", Mathf.Clamp(value, 0, 1));
        }

        /// <summary>
        /// Defaults does not write this or any of the volumes below it, so their keys stay absent
        /// until a setter runs, and they keep reading their getter default.
        /// </summary>
        public static float AmbienceVolume
        {
            get => PlayerPrefs.GetFloat("Audio_AmbienceVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_AmbienceVolume", Mathf.Clamp(value, 0, 1));
        }

        public static float ExplosionVolume
        {
            get => PlayerPrefs.GetFloat("Audio_ExplosionVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_ExplosionVolume", Mathf.Clamp(value, 0, 1));
        }

        public static float EngineTurbineVolume
        {
            get => PlayerPrefs.GetFloat("Audio_EngineTurbineVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_EngineTurbineVolume", Mathf.Clamp(value, 0, 1));
        }

        public static float EngineRumbleVolume
        {
            get => PlayerPrefs.GetFloat("Audio_EngineRumbleVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_EngineRumbleVolume", Mathf.Clamp(value, 0, 1));
        }

        public static float EngineHissVolume
        {
            get => PlayerPrefs.GetFloat("Audio_EngineHissVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_EngineHissVolume", Mathf.Clamp(value, 0, 1));
        }

        public static float PlayerWeaponVolume
        {
            get => PlayerPrefs.GetFloat("Audio_PlayerWeaponVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_PlayerWeaponVolume", Mathf.Clamp(value, 0, 1));
        }

        public static float TurretWeaponVolume
        {
            get => PlayerPrefs.GetFloat("Audio_TurretWeaponVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_TurretWeaponVolume", Mathf.Clamp(value, 0, 1));
        }

        public static float SaucerEngineVolume
        {
            get => PlayerPrefs.GetFloat("Audio_SaucerEngineVolume", 1.0f);
            set => PlayerPrefs.SetFloat("Audio_SaucerEngineVolume", Mathf.Clamp(value, 0, 1));
        }
    }
}
