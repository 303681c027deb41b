using System.Collections.Generic;
using UnityEngine;

namespace App.Ads
{
/// <summary>
/// One ad rectangle of a slot (four corners, local to the slot until A(Transform)).
/// </summary>
public class AdInstance
{
	// Beyond this many times its size an ad is too small on screen to count.
	private const float VIEW_RANGE = 100f;

	public bool JW;

	public AdExposure JT = new AdExposure();

	public List<Vector3> Jw;

	public float JU;

	public float Jv;

	public bool Ju = true;

	public Vector3 Jt;

	private int level;

	private float area;

	private Vector3 normal;

	public AdInstance(List<Vector3> localCorners)
	{
		Jw = new List<Vector3>(localCorners);
	}

	public void A(int level)
	{
		this.level = level;
	}

	// Visible share of the view: world area over squared distance, times how squarely it faces
	// the camera; 0 when not visible.
	public float A()
	{
		if (!JW || JU <= 0f)
		{
			return 0f;
		}
		Vector3 toCamera = (Camera.current.transform.position - Jt).normalized;
		return area * Mathf.Abs(Vector3.Dot(normal, toCamera)) / JU;
	}

	public void A(Transform slot)
	{
		for (int i = 0; i < Jw.Count; i++)
		{
			Jw[i] = slot.TransformPoint(Jw[i]);
		}
		Jt = (Jw[0] + Jw[1] + Jw[2] + Jw[3]) * 0.25f;
		Vector3 cross = Vector3.Cross(Jw[2] - Jw[0], Jw[3] - Jw[1]);
		area = cross.magnitude * 0.5f;
		normal = area > 0f ? cross.normalized : Vector3.zero;
		Jv = Mathf.Max((Jw[2] - Jw[0]).magnitude, (Jw[3] - Jw[1]).magnitude) * VIEW_RANGE;
	}

	public void A(Transform slot, Plane[] planes, float dt)
	{
		JU = (Camera.current.transform.position - Jt).sqrMagnitude;
		bool visible = JU < Jv * Jv;
		foreach (Plane plane in planes)
		{
			if (!Jw.Exists(p => plane.GetSide(p)))
			{
				visible = false;
			}
		}
		if (visible)
		{
			JT.Add(level, dt, !JW);
		}
		JW = visible;
	}
}

/// <summary>
/// Seconds visible and number of views of one instance, per level 0-4.
/// </summary>
public class AdExposure
{
	private readonly float[] seconds = new float[5];

	private readonly float[] views = new float[5];

	public void a()
	{
		for (int i = 0; i < 5; i++)
		{
			seconds[i] = 0f;
			views[i] = 0f;
		}
	}

	public float A(int level)
	{
		return seconds[level];
	}

	public float a(int level)
	{
		return views[level];
	}

	public void Add(int level, float dt, bool newView)
	{
		seconds[level] += dt;
		if (newView)
		{
			views[level] += 1f;
		}
	}
}
}
