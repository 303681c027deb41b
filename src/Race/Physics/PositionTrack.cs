using UnityEngine;

/// <summary>Physics position: Jh = x (sideways), JI = y (height), Ji = z (forward along the hill).</summary>
public struct PositionTrack
{
	public float Jh;
	public float JI;
	public float Ji;

	public PositionTrack(Vector3 v)
	{
		Jh = v.x;
		JI = v.y;
		Ji = v.z;
	}

	public Vector3 A()
	{
		return new Vector3(Jh, JI, Ji);
	}

	public static PositionTrack operator -(PositionTrack p, PositionTrack q)
	{
		return new PositionTrack { Jh = p.Jh - q.Jh, JI = p.JI - q.JI, Ji = p.Ji - q.Ji };
	}

	public static PositionTrack operator *(PositionTrack p, float f)
	{
		return new PositionTrack { Jh = p.Jh * f, JI = p.JI * f, Ji = p.Ji * f };
	}

	public static bool operator ==(PositionTrack p, PositionTrack q)
	{
		return p.Jh == q.Jh && p.JI == q.JI && p.Ji == q.Ji;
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
		return Jh.GetHashCode() ^ JI.GetHashCode() * 31 ^ Ji.GetHashCode() * 17;
	}

	public override string ToString()
	{
		return "(" + Jh.ToString("R") + ", " + JI.ToString("R") + ", " + Ji.ToString("R") + ")";
	}
}

public struct RotationTrack
{
	private Quaternion q;

	public RotationTrack(Quaternion r)
	{
		q = r;
	}

	public Quaternion A()
	{
		return q;
	}
}
