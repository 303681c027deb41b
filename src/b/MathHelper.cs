/*
 * Float and int helpers: clamping, absolute value, min, max, sign and integer powers are plain
 * comparisons or loops, while ceiling, sine, cosine and square root call System.Math in double and
 * cast the result back to float.
 */
using System;

namespace b
{
/// <summary>Float maths for the physics; deterministic (no platform-specific shortcuts).</summary>
public static class MathHelper
{
	/// <summary>Clamp.</summary>
	public static float Clamp(float value, float min, float max)
	{
		// If min is greater than max, min wins: Clamp(5, 10, 2) returns 10. A NaN value fails both
		// comparisons and is returned unchanged.
		return value < min ? min : value > max ? max : value;
	}

	/// <summary>Absolute value.</summary>
	public static float Abs(float value)
	{
		return value < 0f ? -value : value;
	}

	/// <summary>Max.</summary>
	public static int Max(int x, int y)
	{
		return x > y ? x : y;
	}

	/// <summary>Min.</summary>
	public static int Min(int x, int y)
	{
		return x < y ? x : y;
	}

	/// <summary>Max.</summary>
	public static float Max(float x, float y)
	{
		return x > y ? x : y;
	}

	/// <summary>Min.</summary>
	public static float Min(float x, float y)
	{
		return x < y ? x : y;
	}

	/// <summary>Ceiling.</summary>
	public static float Ceiling(float value)
	{
		return (float)Math.Ceiling(value);
	}

	public static float Cos(float radians)
	{
		return (float)Math.Cos(radians);
	}

	/// <summary>Power by repeated multiplication.</summary>
	public static float Pow(float value, int exponent)
	{
		// Exponent 0 or any negative exponent skips the loop and returns 1; Pow(2, 3) multiplies
		// three times: 1, 2, 4, 8.
		float r = 1f;
		for (int i = 0; i < exponent; i++)
		{
			r *= value;
		}
		return r;
	}

	/// <summary>Sign: -1, 0 or 1.</summary>
	public static float Sign(float value)
	{
		// NaN is neither above nor below zero, so it gives 0.
		return value > 0f ? 1f : value < 0f ? -1f : 0f;
	}

	public static float Sin(float radians)
	{
		return (float)Math.Sin(radians);
	}

	public static float Sqrt(float value)
	{
		return (float)Math.Sqrt(value);
	}
}
}
