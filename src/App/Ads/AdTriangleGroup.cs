using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Ads
{
/// <summary>
/// Connected mesh triangles of one UV tile: positions Vertices and UVs Uvs, three per triangle.
/// </summary>
public class AdTriangleGroup
{
	public List<Vector3> Vertices = new List<Vector3>();

	public List<Vector2> Uvs = new List<Vector2>();

	// Takes other in when one of its triangles shares an edge with one of ours.
	public bool TryMerge(ref AdTriangleGroup other)
	{
		if (other == this || other.Vertices.Count < 3)
		{
			return false;
		}
		for (int i = 0; i + 2 < Vertices.Count; i += 3)
		{
			for (int j = 0; j + 2 < other.Vertices.Count; j += 3)
			{
				int shared = 0;
				for (int a = 0; a < 3; a++)
				{
					for (int b = 0; b < 3; b++)
					{
						if ((Vertices[i + a] - other.Vertices[j + b]).sqrMagnitude < 1e-8f)
						{
							shared++;
							break;
						}
					}
				}
				if (shared >= 2)
				{
					Vertices.AddRange(other.Vertices);
					Uvs.AddRange(other.Uvs);
					return true;
				}
			}
		}
		return false;
	}

	// The mesh point at each UV corner (moved into this group's tile), interpolated in the
	// triangle that holds it, or extrapolated from the nearest one.
	public List<Vector3> GetCorners(Vector2[] uvCorners)
	{
		List<Vector3> points = new List<Vector3>();
		foreach (Vector2 corner in uvCorners)
		{
			float best = float.MaxValue;
			Vector3 point = Vector3.zero;
			for (int i = 0; i + 2 < Vertices.Count; i += 3)
			{
				Vector2 centre = (Uvs[i] + Uvs[i + 1] + Uvs[i + 2]) / 3f;
				Vector2 uv = corner + new Vector2((float)Math.Floor(centre.x), (float)Math.Floor(centre.y));
				Vector2 e1 = Uvs[i + 1] - Uvs[i];
				Vector2 e2 = Uvs[i + 2] - Uvs[i];
				Vector2 d = uv - Uvs[i];
				float det = e1.x * e2.y - e1.y * e2.x;
				if (Mathf.Abs(det) < 1e-12f)
				{
					continue;
				}
				float u = (d.x * e2.y - d.y * e2.x) / det;
				float v = (e1.x * d.y - e1.y * d.x) / det;
				float outside = Mathf.Max(0f, Mathf.Max(-u, Mathf.Max(-v, u + v - 1f)));
				if (outside < best)
				{
					best = outside;
					point = Vertices[i] + (Vertices[i + 1] - Vertices[i]) * u + (Vertices[i + 2] - Vertices[i]) * v;
				}
			}
			if (best < float.MaxValue)
			{
				points.Add(point);
			}
		}
		return points;
	}
}
}
