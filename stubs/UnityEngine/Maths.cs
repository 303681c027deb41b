// Stand-in for the Unity 4 engine (not the engine): vector maths (left-handed, degrees).
using System;
using System.Globalization;

namespace UnityEngine
{
/// <summary>
/// These types provide vector, quaternion, colour, rectangle and plane maths with clamp helpers.
/// Matrix4x4 keeps only its four diagonal entries and offers only identity, unlike Unity's full
/// matrix with its operations.
/// </summary>
public struct Vector2
{
	public float x;
	public float y;

	public Vector2(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public static Vector2 zero
	{
		get { return new Vector2(0f, 0f); }
	}

	public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
	public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
	public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
	public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
	public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

	public override bool Equals(object o)
	{
		return o is Vector2 v && x == v.x && y == v.y;
	}

	public override int GetHashCode()
	{
		return HashCode.Combine(x, y);
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
	}
}

public struct Vector3
{
	public float x;
	public float y;
	public float z;

	public Vector3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
	public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
	public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
	public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
	public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

	public float sqrMagnitude
	{
		get { return x * x + y * y + z * z; }
	}

	public float magnitude
	{
		get { return MathF.Sqrt(sqrMagnitude); }
	}

	public Vector3 normalized
	{
		get
		{
			float m = magnitude;
			return m > 1E-5f ? this / m : zero;
		}
	}

	public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
	{
		t = Mathf.Clamp01(t);
		return a + (b - a) * t;
	}

	public static float Distance(Vector3 a, Vector3 b)
	{
		return (a - b).magnitude;
	}

	public static float Dot(Vector3 a, Vector3 b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z;
	}

	public static Vector3 Cross(Vector3 a, Vector3 b)
	{
		return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	}

	public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
	public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
	public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
	public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
	public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1E-10f; }
	public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

	public override bool Equals(object o)
	{
		return o is Vector3 v && x == v.x && y == v.y && z == v.z;
	}

	public override int GetHashCode()
	{
		return HashCode.Combine(x, y, z);
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
	}
}

public struct Quaternion
{
	public float x;
	public float y;
	public float z;
	public float w;

	public Quaternion(float x, float y, float z, float w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}

	public static Quaternion identity
	{
		get { return new Quaternion(0f, 0f, 0f, 1f); }
	}

	public static Quaternion AngleAxis(float angle, Vector3 axis)
	{
		axis = axis.normalized;
		float h = angle * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h);
		return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(h));
	}

	public static Quaternion Euler(float x, float y, float z)
	{
		return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
	}

	public static Quaternion Inverse(Quaternion q)
	{
		float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
		return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
	}

	public static Quaternion LookRotation(Vector3 forward)
	{
		Vector3 f = forward.normalized;
		if (f == Vector3.zero)
		{
			return identity;
		}
		Vector3 r = Vector3.Cross(Vector3.up, f).normalized;
		if (r == Vector3.zero)
		{
			r = Vector3.Cross(Math.Abs(f.x) < 0.9f ? Vector3.right : Vector3.forward, f).normalized;
			r = Vector3.Cross(f, r);
		}
		Vector3 u = Vector3.Cross(f, r);
		float trace = r.x + u.y + f.z;
		if (trace > 0f)
		{
			float s = MathF.Sqrt(trace + 1f) * 2f;
			return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
		}
		if (r.x > u.y && r.x > f.z)
		{
			float s = MathF.Sqrt(1f + r.x - u.y - f.z) * 2f;
			return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
		}
		if (u.y > f.z)
		{
			float s = MathF.Sqrt(1f + u.y - r.x - f.z) * 2f;
			return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
		}
		float s2 = MathF.Sqrt(1f + f.z - r.x - u.y) * 2f;
		return new Quaternion((f.x + r.z) / s2, (f.y + u.z) / s2, 0.25f * s2, (r.y - u.x) / s2);
	}

	public static float Dot(Quaternion a, Quaternion b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
	}

	public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
	{
		t = Mathf.Clamp01(t);
		float s = Dot(a, b) < 0f ? -1f : 1f;
		Quaternion q = new Quaternion(a.x + (s * b.x - a.x) * t, a.y + (s * b.y - a.y) * t, a.z + (s * b.z - a.z) * t, a.w + (s * b.w - a.w) * t);
		float n = MathF.Sqrt(Dot(q, q));
		return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
	}

	public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
	{
		t = Mathf.Clamp01(t);
		float cos = Dot(a, b), s = 1f;
		if (cos < 0f)
		{
			cos = -cos;
			s = -1f;
		}
		if (cos > 0.9995f)
		{
			return Lerp(a, b, t);
		}
		float angle = MathF.Acos(cos), sin = MathF.Sin(angle);
		float wa = MathF.Sin((1f - t) * angle) / sin, wb = s * MathF.Sin(t * angle) / sin;
		return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
	}

	public static Quaternion operator *(Quaternion a, Quaternion b)
	{
		return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z, a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
	}

	public static Vector3 operator *(Quaternion q, Vector3 v)
	{
		Vector3 u = new Vector3(q.x, q.y, q.z);
		Vector3 t = Vector3.Cross(u, v) * 2f;
		return v + t * q.w + Vector3.Cross(u, t);
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
	}
}

public struct Color
{
	public float r;
	public float g;
	public float b;
	public float a;

	public Color(float r, float g, float b, float a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	public Color(float r, float g, float b) : this(r, g, b, 1f)
	{
	}

	public static Color white { get { return new Color(1f, 1f, 1f); } }
	public static Color black { get { return new Color(0f, 0f, 0f); } }

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}
}

public struct Rect
{
	public float x { get; set; }
	public float y { get; set; }
	public float width { get; set; }
	public float height { get; set; }

	public Rect(float x, float y, float width, float height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

	public float xMax
	{
		get { return x + width; }
	}

	public float yMax
	{
		get { return y + height; }
	}

	public bool Contains(Vector2 p)
	{
		return p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
	}
}

public struct Matrix4x4
{
	public float m00, m11, m22, m33;

	public static Matrix4x4 identity
	{
		get { return new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f }; }
	}
}

public struct Plane
{
	public Vector3 normal { get; set; }
	public float distance { get; set; }

	public Plane(Vector3 inNormal, Vector3 inPoint)
	{
		normal = inNormal.normalized;
		distance = -Vector3.Dot(normal, inPoint);
	}

	public bool GetSide(Vector3 p)
	{
		return Vector3.Dot(normal, p) + distance > 0f;
	}
}

public static class Mathf
{
	public const float Deg2Rad = MathF.PI / 180f;

	public static float Clamp(float v, float min, float max)
	{
		return v < min ? min : v > max ? max : v;
	}

	public static float Clamp01(float v)
	{
		return Clamp(v, 0f, 1f);
	}

	public static float Abs(float v)
	{
		return Math.Abs(v);
	}

	public static float Min(float a, float b)
	{
		return a < b ? a : b;
	}

	public static float Max(float a, float b)
	{
		return a > b ? a : b;
	}
}
}
