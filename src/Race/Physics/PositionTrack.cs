/*
 * A plain float triple for physics positions, with Vector3 conversion, component-wise subtraction
 * and scaling, and exact equality; DSplineInterpolator builds its samples and arc lengths on it.
 * RotationTrack wraps a Quaternion the same way.
 */
using UnityEngine;

/// <summary>Physics position: X = x (sideways), Y = y (height), Z = z (forward along the hill).</summary>
public struct PositionTrack
{
	public float X;
	public float Y;
	public float Z;

	public PositionTrack(Vector3 v)
	{
		X = v.x;
		Y = v.y;
		Z = v.z;
	}

	public Vector3 ToVector3()
	{
		return new Vector3(X, Y, Z);
	}

	public static PositionTrack operator -(PositionTrack p, PositionTrack q)
	{
		return new PositionTrack { X = p.X - q.X, Y = p.Y - q.Y, Z = p.Z - q.Z };
	}

	public static PositionTrack operator *(PositionTrack p, float f)
	{
		return new PositionTrack { X = p.X * f, Y = p.Y * f, Z = p.Z * f };
	}

	public static bool operator ==(PositionTrack p, PositionTrack q)
	{
		// Exact float comparison: values that differ only by rounding are unequal, and a position
		// holding NaN is not equal to itself.
		return p.X == q.X && p.Y == q.Y && p.Z == q.Z;
	}

	public static bool operator !=(PositionTrack p, PositionTrack q)
	{
		return !(p == q);
	}

	public override bool Equals(object o)
	{
		return o is PositionTrack && this == (PositionTrack)o;
	}

	public override int GetHashCode()
	{
		return X.GetHashCode() ^ Y.GetHashCode() * 31 ^ Z.GetHashCode() * 17;
	}

	public override string ToString()
	{
		// "R" is the round-trip format, so each printed number parses back to the same float.
		return "(" + X.ToString("R") + ", " + Y.ToString("R") + ", " + Z.ToString("R") + ")";
	}
}

public struct RotationTrack
{
	private Quaternion rotation;

	public RotationTrack(Quaternion r)
	{
		rotation = r;
	}

	public Quaternion ToQuaternion()
	{
		return rotation;
	}
}
