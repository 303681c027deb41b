using System;

namespace b
{
/// <summary>Float maths for the physics; deterministic (no platform-specific shortcuts).</summary>
public static class MathHelper
{
	/// <summary>Clamp.</summary>
	public static float A(float value, float min, float max)
	{
		return value < min ? min : value > max ? max : value;
	}

	/// <summary>Absolute value.</summary>
	public static float A(float value)
	{
		return value < 0f ? -value : value;
	}

	/// <summary>Max.</summary>
	public static int A(int x, int y)
	{
		return x > y ? x : y;
	}

	/// <summary>Min.</summary>
	public static int a(int x, int y)
	{
		return x < y ? x : y;
	}

	/// <summary>Max.</summary>
	public static float b(float x, float y)
	{
		return x > y ? x : y;
	}

	/// <summary>Min.</summary>
	public static float C(float x, float y)
	{
		return x < y ? x : y;
	}

	/// <summary>Ceiling.</summary>
	public static float C(float value)
	{
		return (float)Math.Ceiling(value);
	}

	public static float c(float radians)
	{
		return (float)Math.Cos(radians);
	}

	/// <summary>Power by repeated multiplication.</summary>
	public static float c(float value, int exponent)
	{
		float r = 1f;
		for (int i = 0; i < exponent; i++)
		{
			r *= value;
		}
		return r;
	}

	/// <summary>Sign: -1, 0 or 1.</summary>
	public static float e(float value)
	{
		return value > 0f ? 1f : value < 0f ? -1f : 0f;
	}

	public static float F(float radians)
	{
		return (float)Math.Sin(radians);
	}

	public static float f(float value)
	{
		return (float)Math.Sqrt(value);
	}
}
}
