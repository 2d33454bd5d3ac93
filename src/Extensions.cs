/*
 * Static extension helpers for searching arrays, clamping and interpolating Unity floats and
 * vectors, detecting destroyed Unity objects, and testing or summing sequences through a delegate.
 * Each method stands alone and shares no state with the others.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public static partial class Extensions
{
	/// <summary>
	/// Scans from index 0 and returns the first index whose element satisfies the predicate, so
	/// duplicates resolve to the earliest match.
	/// </summary>
	public static int IndexOf<T>(this T[] a, Predicate<T> predicate)
	{
		for(int i = 0; i < a.Length; i++)
		{
			if(predicate(a[i]))
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Returns the index of the first element equal to o, or -1 when there is none.
	/// </summary>
	public static int IndexOf<T>(this T[] a, T o)
	{
		return Array.IndexOf(a, o);
	}

	public static bool Contains<T>(this T[] a, T o)
	{
		return (a.IndexOf(o) != -1);
	}

	public static bool IndexInArray<T>(this T[] a, int index)
	{
		return (index >= 0 && index < a.Length);
	}

	/// <summary>
	/// Unlike a clamped lerp, t outside 0..1 extrapolates past a or b: with a=(0,0,0), b=(2,0,0)
	/// and t=1.5 the result is (3,0,0).
	/// </summary>
	public static Vector3 LerpNoClamp(this Vector3 a, Vector3 b, float t)
	{
		return a + ((b - a) * t);
	}

	public static float Clamp(this float v, float min, float max)
	{
		return Mathf.Clamp(v, min, max);
	}

	public static Vector2 Clamp(this Vector2 v, float min, float max)
	{
		return new Vector2(Mathf.Clamp(v.x, min, max), Mathf.Clamp(v.y, min, max));
	}

	public static Vector2 Clamp(this Vector2 v, float minX, float maxX, float minY, float maxY)
	{
		return new Vector2(Mathf.Clamp(v.x, minX, maxX), Mathf.Clamp(v.y, minY, maxY));
	}

	/// <summary>
	/// Zero means out of range here, so a value exactly at min also yields 0 when stretched. For
	/// v=3, min=2, max=6 and stretch, the result is (3-2)/(6-2)=0.25; v=7 gives 0 whatever stretch
	/// is.
	/// </summary>
	public static float ClampZero(this float v, float min, float max, bool stretch)
	{
		if(v < min || v > max)
			return 0;
		if(!stretch)
			return v;
		return ((v - min) / (max - min));
	}

	/// <summary>
	/// Unity's overloaded == reports a destroyed object as null while the reference itself is still
	/// set, so this is true only for a destroyed object and false for a plain null reference.
	/// </summary>
	public static bool IsDestroyed(this GameObject gameObject)
	{
		return gameObject == null && !ReferenceEquals(gameObject, null);
	}

	public static bool IsDestroyed(this Transform transform)
	{
		return transform == null && !ReferenceEquals(transform, null);
	}

	public static bool Any<T>(this IEnumerable<T> input, Predicate<T> condition)
	{
		foreach(var o in input)
		{
			if(condition(o))
				return true;
		}
		return false;
	}

	public static float SumFloat<T>(this IEnumerable<T> input, Func<T, float> accessor)
	{
		float val = 0;
		foreach(var o in input)
		{
			val += accessor(o);
		}
		return val;
	}

	public static Vector2 SumVector2<T>(this IEnumerable<T> input, Func<T, Vector2> accessor)
	{
		float x = 0;
		float y = 0;
		foreach(var o in input)
		{
			var v = accessor(o);
			x += v.x;
			y += v.y;
		}
		return new Vector2(x, y);
	}
}
