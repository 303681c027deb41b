using System.Collections.Generic;
using UnityEngine;

namespace App.Ads
{
/// <summary>
/// One ad rectangle of a slot (four corners, local to the slot until ApplyTransform(Transform)).
/// </summary>
public class AdInstance
{
	// Beyond this many times its size an ad is too small on screen to count.
	private const float VIEW_RANGE = 100f;

	public bool Visible;

	public AdExposure Exposure = new AdExposure();

	public List<Vector3> Corners;

	public float SquaredDistance;

	public float ViewDistance;

	public bool Parked = true;

	public Vector3 Centre;

	private int level;

	private float area;

	private Vector3 normal;

	public AdInstance(List<Vector3> localCorners)
	{
		Corners = new List<Vector3>(localCorners);
	}

	public void SetLevel(int level)
	{
		this.level = level;
	}

	// Visible share of the view: world area over squared distance, times how squarely it faces
	// the camera; 0 when not visible.
	public float GetVisibleArea()
	{
		if (!Visible || SquaredDistance <= 0f)
		{
			return 0f;
		}
		Vector3 toCamera = (Camera.current.transform.position - Centre).normalized;
		return area * Mathf.Abs(Vector3.Dot(normal, toCamera)) / SquaredDistance;
	}

	public void ApplyTransform(Transform slot)
	{
		for (int i = 0; i < Corners.Count; i++)
		{
			Corners[i] = slot.TransformPoint(Corners[i]);
		}
		Centre = (Corners[0] + Corners[1] + Corners[2] + Corners[3]) * 0.25f;
		Vector3 cross = Vector3.Cross(Corners[2] - Corners[0], Corners[3] - Corners[1]);
		area = cross.magnitude * 0.5f;
		normal = area > 0f ? cross.normalized : Vector3.zero;
		ViewDistance = Mathf.Max((Corners[2] - Corners[0]).magnitude, (Corners[3] - Corners[1]).magnitude) * VIEW_RANGE;
	}

	public void UpdateVisibility(Transform slot, Plane[] planes, float dt)
	{
		SquaredDistance = (Camera.current.transform.position - Centre).sqrMagnitude;
		bool visible = SquaredDistance < ViewDistance * ViewDistance;
		foreach (Plane plane in planes)
		{
			if (!Corners.Exists(p => plane.GetSide(p)))
			{
				visible = false;
			}
		}
		if (visible)
		{
			Exposure.Add(level, dt, !Visible);
		}
		Visible = visible;
	}
}

/// <summary>
/// Seconds visible and number of views of one instance, per level 0-4.
/// </summary>
public class AdExposure
{
	private readonly float[] seconds = new float[5];

	private readonly float[] views = new float[5];

	public void Clear()
	{
		for (int i = 0; i < 5; i++)
		{
			seconds[i] = 0f;
			views[i] = 0f;
		}
	}

	public float GetSeconds(int level)
	{
		return seconds[level];
	}

	public float GetViews(int level)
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
