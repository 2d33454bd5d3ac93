/*
 * Shared helpers and tuning tables: clamped per-level array lookup, PlayerPrefs settings limited
 * to a list of allowed values, audio playback scaled by the volume settings in
 * WorldSettings.Audio, rich-text formatting, interpolation, angle wrapping and camera layer
 * toggling. GetMappedSetting reads a stored choice, and RotateMappedSetting steps it through the
 * same list.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Common
{
	// Misc
	public static T ByLevel<T>(int level, T[] data)
	{
		// Clamps the index so out-of-range levels reuse the nearest end: with the 37-entry
		// PilotsNeeded, level 50 reads index 36 and level -3 reads index 0. An empty array still
		// throws.
		return data[Mathf.Clamp(level, 0, data.Length - 1)];
	}

	/// <summary>
	/// A stored value missing from knownValues, such as an outdated or hand-edited one, falls back
	/// to defaultValue.
	/// </summary>
	public static string GetMappedSetting(string[] knownValues, string name, string defaultValue)
	{
		string value = PlayerPrefs.GetString(name, defaultValue);

		if (!knownValues.Contains(value))
			value = defaultValue;

		return value;
	}

	/// <summary>
	/// Wraps at both ends: with HudStyles, "Off" moving right gives "Cockpit", and "Cockpit" moving
	/// left gives "Off".
	/// </summary>
	public static string RotateMappedSetting(string[] knownValues, string currentValue, bool left)
	{
		int index = knownValues.IndexOf(currentValue);

		if (left)
		{
			if (index > 0)
				index--;
			else
				index = knownValues.Length - 1;
		}
		else
		{
			if (index < knownValues.Length - 1)
				index++;
			else
				index = 0;
		}

		return knownValues[index];
	}

	// Constants
	public static readonly string Version = "1.1";
	public static readonly bool IsVREnabled = true;
	public static bool DebugMode = false;

	public static readonly string[] ForbiddenInputDevices = { "Mouse", "Pen", "Touchscreen" };
	public static readonly string[] DefaultEnabledDevices = { "Keyboard", "Gamepad", "XR" };

	/// <summary>
	/// Listed in HudStyles, so it passes the check in GetMappedSetting.
	/// </summary>
	public static readonly string HudStyleDefault = "Cockpit";
	public static readonly string[] HudStyles = { "Cockpit", "Cockpit (Frameless)", "Flat", "Wide", "Minimal", "Off" };

	public static readonly float ManualModeMaximumAltitude = 35;
	public static readonly float LevelExitAtmosphereAltitude = 80;

	public static readonly float ControlStep = 2;

	// Utils
	public static void PlaySound(AudioSource audio)                             { Common.PlaySound(audio, 1); }
	/// <summary>
	/// Scales by the sound-effects setting and clamps the result to 0..1; offset starts playback
	/// that many seconds into the clip.
	/// </summary>
	public static void PlaySound(AudioSource audio, float volume)               { audio.volume = Mathf.Clamp(volume * WorldSettings.Audio.SoundEffectsVolume, 0, 1); audio.Play(); }
	public static void PlaySound(AudioSource audio, float volume, float offset) { audio.volume = Mathf.Clamp(volume * WorldSettings.Audio.SoundEffectsVolume, 0, 1); audio.time = offset; audio.Play(); }
	/// <summary>
	/// Reapplies the sound-effects scaling on each call, so callers pass the raw volume; passing
	/// audio.volume back in would scale it twice.
	/// </summary>
	public static void UpdateSound(AudioSource audio, float volume)             { audio.volume = volume * WorldSettings.Audio.SoundEffectsVolume; }
	public static void UpdateSound(AudioSource audio, float volume, float pitch) { audio.volume = volume * WorldSettings.Audio.SoundEffectsVolume; audio.pitch = pitch; }
	public static void PlayMusic(AudioSource audio) { audio.volume = WorldSettings.Audio.MusicVolume; audio.Play(); }
	public static void StopMusic(AudioSource audio) { audio.Stop(); }

	/// <summary>
	/// The mspace tag gives every character a fixed 0.85em advance; the overloads with arguments
	/// run string.Format first, so braces in s are placeholders.
	/// </summary>
	public static string FormatMonospace(string s)                 { return "<mspace=0.85em>" + s + "</mspace>"; }
	public static string FormatMonospace(string s, object arg0)    { return "<mspace=0.85em>" + string.Format(s, arg0) + "</mspace>"; }
	public static string FormatMonospace(string s, object arg0, object arg1) { return "<mspace=0.85em>" + string.Format(s, arg0, arg1) + "</mspace>"; }
	public static string FormatMonospace(string s, params object[] args) { return "<mspace=0.85em>" + string.Format(s, args) + "</mspace>"; }

	/// <summary>
	/// Unclamped: Blend(10, 20, 0.25) gives 12.5, and p outside 0..1 extrapolates past either end.
	/// </summary>
	public static float Blend(float a, float b, float p) { return a + (b - a) * p; }
	public static Color BlendColors(Color a, Color b, float p) { return new Color(Blend(a.r, b.r, p), Blend(a.g, b.g, p), Blend(a.b, b.b, p), Blend(a.a, b.a, p)); }
	/// <summary>
	/// Time 3 between 2 and 6 gives 0.25. If start equals end, later times give 1 and earlier times
	/// give 0, while a time exactly at start gives NaN, since 0/0 passes through the clamp.
	/// </summary>
	public static float TimeProgress(float time, float start, float end) {
		float length = end - start;
		return Mathf.Clamp((time - start) / length, 0, 1);
	}
	public static float TimeProgressReverse(float time, float start, float end) { return 1f - TimeProgress(time, start, end); }
	
	// Hide or show entities when rendering scene for VR
	public static void SetCameraLayer(Camera camera, string layer, bool show)
	{
		// Each layer is one cullingMask bit, set with OR or cleared with AND of the complement,
		// leaving other layers as they were. An unknown name gives -1, and C# masks the shift
		// count, so bit 31 changes.
		if (show)
			camera.cullingMask |= 1 << LayerMask.NameToLayer(layer);
		else
			camera.cullingMask &= ~(1 << LayerMask.NameToLayer(layer));
	}

	// Planetoid is a perfect sphere, so 2d distance is enough for our purposes
	internal static float Distance2D(Vector3 a, Vector3 b) { return Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z)); }

	// Sometimes, the angles can exceed 0 <-> 360
	public static float ClampAngle(float angle)
	{
		// Adds or subtracts whole turns until the value lies within 0..360, keeping 360 itself:
		// -30 gives 330 and 725 gives 5.
		float ret = angle;
		for (; ret < 0; ret += 360) ;
		for (; ret > 360; ret -= 360) ;
		return ret;
	}

	public static float ClampAnglePosNeg(float angle)
	{
		// Same approach for -180..180: 270 gives -90 and -190 gives 170.
		float ret = angle;
		for (; ret < -180; ret += 360) ;
		for (; ret > 180; ret -= 360) ;
		return ret;
	}

	// GameCenter X,Y coordinate offset for each part of the world
	public static readonly Vector3
		WorldOffsetC = new Vector3(0, 0, 0),
		WorldOffsetNW = new Vector3(-200, 0, 200),
		WorldOffsetN = new Vector3(0, 0, 200),
		WorldOffsetNE = new Vector3(200, 0, 200),
		WorldOffsetW = new Vector3(-200, 0, 0),
		WorldOffsetE = new Vector3(200, 0, 0),
		WorldOffsetSW = new Vector3(-200, 0, -200),
		WorldOffsetS = new Vector3(0, 0, -200),
		WorldOffsetSE = new Vector3(200, 0, -200);

	// GameCenter X,Y coordinate offset for each planet signpost
	public static readonly Vector3
		MarkerOffsetC = new Vector3(0, 0, 0),
		MarkerOffsetNW = new Vector3(-160, 160, 0),
		MarkerOffsetN = new Vector3(0, 160, 0),
		MarkerOffsetNE = new Vector3(160, 160, 0),
		MarkerOffsetW = new Vector3(-160, 0, 0),
		MarkerOffsetE = new Vector3(160, 0, 0),
		MarkerOffsetSW = new Vector3(-160, -160, 0),
		MarkerOffsetS = new Vector3(0, -160, 0),
		MarkerOffsetSE = new Vector3(160, -160, 0);

	/// <summary>
	/// Each value from 2 to 19 covers two consecutive indices, and 20 covers the last, for 37
	/// entries in all.
	/// </summary>
	public static readonly int[] PilotsNeeded =
	{
		2, 2,
		3, 3,
		4, 4,
		5, 5,
		6, 6,
		7, 7,
		8, 8,
		9, 9,
		10, 10,
		11, 11,
		12, 12,
		13, 13,
		14, 14,
		15, 15,
		16, 16,
		17, 17,
		18, 18,
		19, 19,
		20
	};

	/// <summary>
	/// Same 29-entry length as AlienReactHitsMax and never above it at the same index; the gap is 3
	/// through index 24 and narrows to 0 at index 28.
	/// </summary>
	public static readonly int[] AlienReactHitsMin =
	{
		10, 10, 10, 10, 10, 10, 10, 9, 9, 8,
		8, 7, 7, 6, 6, 5, 5, 4, 4, 3,
		3, 2, 2, 1, 1, 1, 1, 1, 1
	};

	/// <summary>
	/// 1.00 through index 10, then falling about 0.06 per index to 0.25 at index 22.
	/// </summary>
	public static readonly float[] AlienChanceGreenHelmet =
	{
		1.00f, 1.00f, 1.00f, 1.00f, 1.00f, 1.00f, 1.00f, 1.00f, 1.00f, 1.00f,
		1.00f, 0.94f, 0.88f, 0.81f, 0.75f, 0.69f, 0.63f, 0.56f, 0.50f, 0.44f,
		0.38f, 0.31f, 0.25f
	};

	public static readonly int[] AlienReactHitsMax =
	{
		13, 13, 13, 13, 13, 13, 13, 12, 12, 11,
		11, 10, 10, 9, 9, 8, 8, 7, 7, 6,
		6, 5, 5, 4, 4, 3, 3, 2, 1
	};

	/// <summary>
	/// Zero at indices 0 and 1, then index i holds i/64: index 2 is 0.03125 and index 43 is
	/// 0.671875.
	/// </summary>
	public static readonly float[] TerrainCellTurretChance =
	{
		0.000000f, 0.000000f, 0.031250f, 0.046875f, 0.062500f, 0.078125f, 0.093750f, 0.109375f, 0.125000f, 0.140625f,
		0.156250f, 0.171875f, 0.187500f, 0.203125f, 0.218750f, 0.234375f, 0.250000f, 0.265625f, 0.281250f, 0.296875f,
		0.312500f, 0.328125f, 0.343750f, 0.359375f, 0.375000f, 0.390625f, 0.406250f, 0.421875f, 0.437500f, 0.453125f,
		0.468750f, 0.484375f, 0.500000f, 0.515625f, 0.531250f, 0.546875f, 0.562500f, 0.578125f, 0.593750f, 0.609375f,
		0.625000f, 0.640625f, 0.656250f, 0.671875f
	};

	/// <summary>
	/// Zero at indices 0 and 1, then 3.5 at index 2, falling by 1/6 every two indices to 1/3 at
	/// indices 39 and 40.
	/// </summary>
	public static readonly float[] TurretFireDelay =
	{
		0.000000f, 0.000000f, 3.500000f, 3.333333f, 3.333333f, 3.166667f, 3.166667f, 3.000000f, 3.000000f, 2.833333f,
		2.833333f, 2.666667f, 2.666667f, 2.500000f, 2.500000f, 2.333333f, 2.333333f, 2.166667f, 2.166667f, 2.000000f,
		2.000000f, 1.833333f, 1.833333f, 1.666667f, 1.666667f, 1.500000f, 1.500000f, 1.333333f, 1.333333f, 1.166667f,
		1.166667f, 1.000000f, 1.000000f, 0.8333334f, 0.8333334f, 0.6666667f, 0.6666667f, 0.500000f, 0.500000f, 0.3333333f,
		0.3333333f
	};

	/// <summary>
	/// Zero at indices 0 and 1, then 2/3 at index 2, falling by 1/30 every two indices to about
	/// 0.1333 at index 33.
	/// </summary>
	public static readonly float[] TurretLockOnDelay =
	{
		0.000000f, 0.000000f, 0.6666667f, 0.6333334f, 0.6333334f, 0.600000f, 0.600000f, 0.5666667f, 0.5666667f, 0.5333334f,
		0.5333334f, 0.500000f, 0.500000f, 0.4666667f, 0.4666667f, 0.4333334f, 0.4333334f, 0.400000f, 0.400000f, 0.3666667f,
		0.3666667f, 0.3333333f, 0.3333333f, 0.300000f, 0.300000f, 0.2666667f, 0.2666667f, 0.2333333f, 0.2333333f, 0.200000f,
		0.200000f, 0.1666667f, 0.1666667f, 0.1333333f
	};

	/// <summary>
	/// No zeros: 2.0 through index 4, then falling unevenly to 0.1 at index 33.
	/// </summary>
	public static readonly float[] TurretLockStartDelay =
	{
		2.000000f, 2.000000f, 2.000000f, 2.000000f, 2.000000f, 1.800000f, 1.800000f, 1.700000f, 1.600000f, 1.500000f,
		1.500000f, 1.400000f, 1.400000f, 1.300000f, 1.200000f, 1.100000f, 1.000000f, 1.000000f, 1.000000f, 0.900000f,
		0.900000f, 0.800000f, 0.800000f, 0.700000f, 0.700000f, 0.600000f, 0.600000f, 0.500000f, 0.500000f, 0.400000f,
		0.400000f, 0.300000f, 0.200000f, 0.100000f
	};

	/// <summary>
	/// Zero at indices 0 to 3, then 13.333 at index 4, falling by 1/3 per index to 1.333 at index
	/// 40.
	/// </summary>
	public static readonly float[] SaucerSpawnDelay =
	{
		0.000000f, 0.000000f, 0.000000f, 0.000000f, 13.333333f, 13.000000f, 12.666667f, 12.333333f, 12.000000f, 11.666667f,
		11.333333f, 11.000000f, 10.666667f, 10.333333f, 10.000000f, 9.666667f, 9.333334f, 9.000000f, 8.666667f, 8.333334f,
		8.000000f, 7.666667f, 7.333333f, 7.000000f, 6.666667f, 6.333333f, 6.000000f, 5.666667f, 5.333333f, 5.000000f,
		4.666667f, 4.333333f, 4.000000f, 3.666667f, 3.333333f, 3.000000f, 2.666667f, 2.333333f, 2.000000f, 1.666667f,
		1.333333f
	};
}
