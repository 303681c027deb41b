using System;
using UnityEngine;

public class SplineInterpolatorBase
{
	public enum EState
	{
		RESET,
		ONCE,
		STOPPED
	}

	protected EState Mode;

	public EState GetMode()
	{
		return Mode;
	}

	/// <summary>Arms a one-shot run: GetMode() reports ONCE until a sample at the end of the spline.</summary>
	public void PlayOnce()
	{
		Mode = EState.ONCE;
	}

	internal void Rewind()
	{
		Mode = EState.RESET;
	}
}

/// <summary>
/// Catmull-Rom spline through the control points, sampled by arc length. Index 0 and GetPointCount()-1 are the
/// automatic duplicated end points; 1 is the first real point.
/// </summary>
public class DSplineInterpolator : SplineInterpolatorBase
{
	private const int Steps = 16;
	private readonly PositionTrack[] points;
	private readonly Quaternion[] rotations;
	private readonly PositionTrack[] samples;
	private readonly float[] lengths;
	public readonly float Length;

	public DSplineInterpolator(PositionTrack[] p, Quaternion[] r)
	{
		points = p;
		rotations = r;
		int n = Math.Max(1, (p.Length - 1) * Steps + 1);
		samples = new PositionTrack[n];
		lengths = new float[n];
		if (p.Length == 0)
		{
			return;
		}
		samples[0] = p[0];
		for (int i = 1; i < n; i++)
		{
			samples[i] = Eval((i - 1) / Steps, (float)((i - 1) % Steps + 1) / Steps);
			PositionTrack d = samples[i] - samples[i - 1];
			lengths[i] = lengths[i - 1] + (float)Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z);
		}
		Length = lengths[n - 1];
	}

	private PositionTrack Eval(int k, float u)
	{
		int last = points.Length - 1;
		PositionTrack p0 = points[Math.Max(k - 1, 0)], p1 = points[k], p2 = points[Math.Min(k + 1, last)], p3 = points[Math.Min(k + 2, last)];
		return new PositionTrack { X = CatmullRom(p0.X, p1.X, p2.X, p3.X, u), Y = CatmullRom(p0.Y, p1.Y, p2.Y, p3.Y, u), Z = CatmullRom(p0.Z, p1.Z, p2.Z, p3.Z, u) };
	}

	private static float CatmullRom(float a, float b, float c, float d, float u)
	{
		return 0.5f * (2f * b + (c - a) * u + (2f * a - 5f * b + 4f * c - d) * u * u + (3f * b - a - 3f * c + d) * u * u * u);
	}

	public int GetPointCount()
	{
		return points.Length + 2;
	}

	private int Real(int i)
	{
		return Math.Max(0, Math.Min(i - 1, points.Length - 1));
	}

	public PositionTrack GetPointPosition(int i)
	{
		return points[Real(i)];
	}

	public RotationTrack GetPointRotation(int i)
	{
		return new RotationTrack(rotations[Real(i)]);
	}

	/// <summary>Fraction (0..1 of the arc length) of control point i.</summary>
	public float GetPointFraction(int i)
	{
		return Length > 0f ? lengths[Real(i) * Steps] / Length : 0f;
	}

	/// <summary>Position and rotation at fraction t of the arc length.</summary>
	public void Sample(float t, out PositionTrack pos, out RotationTrack rot)
	{
		if (Mode == EState.ONCE && t >= 1f)
		{
			Mode = EState.STOPPED;
		}
		if (points.Length < 2)
		{
			pos = points.Length == 0 ? default(PositionTrack) : points[0];
			rot = new RotationTrack(points.Length == 0 ? Quaternion.identity : rotations[0]);
			return;
		}
		float s = Math.Max(0f, Math.Min(t, 1f)) * Length;
		int lo = 0, hi = lengths.Length - 1;
		while (hi - lo > 1)
		{
			int mid = (lo + hi) / 2;
			if (lengths[mid] <= s)
			{
				lo = mid;
			}
			else
			{
				hi = mid;
			}
		}
		float span = lengths[hi] - lengths[lo];
		float g = lo + (span > 0f ? (s - lengths[lo]) / span : 0f);
		int k = Math.Min((int)g / Steps, points.Length - 2);
		float u = g / Steps - k;
		pos = Eval(k, u);
		rot = new RotationTrack(Quaternion.Lerp(rotations[k], rotations[k + 1], u));
	}

	/// <summary>Nearest point on the spline to p, measured in the vertical y-z plane.</summary>
	public PositionTrack GetNearestPoint(PositionTrack p)
	{
		PositionTrack q;
		Project(p, out q);
		return q;
	}

	/// <summary>Distance in metres along the spline of the point nearest to p.</summary>
	public float GetDistanceAlong(PositionTrack p)
	{
		PositionTrack q;
		return Project(p, out q);
	}

	private float Project(PositionTrack p, out PositionTrack q)
	{
		q = samples[0];
		float best = float.MaxValue, along = 0f;
		for (int i = 0; i + 1 < samples.Length; i++)
		{
			PositionTrack a = samples[i], d = samples[i + 1] - a;
			float len2 = d.Y * d.Y + d.Z * d.Z;
			float w = len2 > 0f ? Math.Max(0f, Math.Min(1f, ((p.Y - a.Y) * d.Y + (p.Z - a.Z) * d.Z) / len2)) : 0f;
			PositionTrack c = new PositionTrack { X = a.X + d.X * w, Y = a.Y + d.Y * w, Z = a.Z + d.Z * w };
			float dist = (p.Y - c.Y) * (p.Y - c.Y) + (p.Z - c.Z) * (p.Z - c.Z);
			if (dist < best)
			{
				best = dist;
				q = c;
				along = lengths[i] + (lengths[i + 1] - lengths[i]) * w;
			}
		}
		return along;
	}
}

public class SplineControllerBase : MonoBehaviour
{
	protected float Progress;

	/// <summary>Progress of the follower, 0..1.</summary>
	public float GetProgress()
	{
		return Progress;
	}
}

/// <summary>
/// Spline on a scene object; its control points are the object's children in order. Moves
/// ControlledObject along the spline at Speed (fraction of the spline per second) once started.
/// </summary>
public class DSplineController : SplineControllerBase
{
	public GameObject ControlledObject;
	public float Speed = 0.1f;
	private bool running;
	private DSplineInterpolator interp;

	public DSplineInterpolator SplineInterp
	{
		get
		{
			if (interp == null)
			{
				int n = transform.childCount;
				PositionTrack[] p = new PositionTrack[n];
				Quaternion[] r = new Quaternion[n];
				for (int i = 0; i < n; i++)
				{
					p[i] = new PositionTrack(transform.GetChild(i).position);
					r[i] = transform.GetChild(i).rotation;
				}
				interp = new DSplineInterpolator(p, r);
			}
			return interp;
		}
	}

	public void Reset()
	{
		running = false;
		Progress = 0f;
		SplineInterp.Rewind();
	}

	/// <summary>Starts following from progress p.</summary>
	public void StartFrom(float p)
	{
		Progress = Math.Max(0f, Math.Min(p, 1f));
		running = true;
	}

	public void Update()
	{
		if (!running || ControlledObject == null)
		{
			return;
		}
		Progress = Math.Min(1f, Progress + Time.deltaTime * Speed);
		PositionTrack pos;
		RotationTrack rot;
		SplineInterp.Sample(Progress, out pos, out rot);
		ControlledObject.transform.position = pos.ToVector3();
		ControlledObject.transform.rotation = rot.ToQuaternion();
		running = Progress < 1f;
	}
}
