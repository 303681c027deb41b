/*
 * Turns an ad surface's mesh into rectangular ad instances and tracks how visible they are on each
 * frame. When no corners are stored, CreateInstances sorts the mesh triangles into buckets by UV
 * tile. It keeps the triangles whose UV centroid falls inside the AdGroup's UV rectangle, merges
 * neighbours, and appends four corners per merged group to AdRects. Awake then wraps each run of
 * four corners in an AdInstance. On each render by the relevant camera, OnWillRenderObject
 * re-activates nearby parked instances in turn, updates the active ones, sums VisibleArea and
 * parks far, invisible ones, and BuildAd later scales the accumulated exposure into an AdData.
 */
using System;
using System.Collections.Generic;
using App.Ads;
using B;
using C;
using UnityEngine;

[AddComponentMenu("Ad Slot")]
public class AdSlot : SlotBehaviour
{
	public AdGroup AdGroup;

	/// <summary>
	/// Flattened corner list: each run of four consecutive entries becomes one AdInstance in Awake.
	/// </summary>
	public List<Vector3> AdRects = new List<Vector3>();

	public bool DebugDrawAdRects;

	public int Id = -1;

	public bool IsGuiAd;

	private Transform mCamTransform;

	private int mCounter;

	private Material mDebugLineMaterial;

	/// <summary>
	/// Instances that get per-frame visibility updates; CheckForVisibility appends the instances it
	/// unparks and OnWillRenderObject removes the ones it parks.
	/// </summary>
	private LinkedList<AdInstance> mActiveAdInstances = new LinkedList<AdInstance>();

	private List<AdInstance> mAdInstances = new List<AdInstance>();

	/// <summary>
	/// Time of the previous visibility update, from DebugLog.GetTime; zero means there has been no
	/// update yet, so the first measured frame only records the time.
	/// </summary>
	private float mLastTime;

	private Transform mTransform;

	private static bool mIsSeedInitialized;

	private static readonly float PERCENTAGE_OF_AD_INSTANCES_EVALUATED = 0.1f;

	public float VisibleArea { get; private set; }

	/// <summary>
	/// When mIsSeedInitialized is false, seeds Unity's global generator by XOR-mixing parts of the
	/// current date and time with the realtime clock, then returns Random.value, a float in [0, 1].
	/// </summary>
	private static float mRandom
	{
		get
		{
			if (!mIsSeedInitialized)
			{
				DateTime now = DateTime.Now;
				UnityEngine.Random.seed = now.Millisecond ^ now.Minute * 63 ^ now.Hour * 4095 ^ now.DayOfYear * 262143 ^ now.Year * 16777215 ^ (int)(now.Ticks * 31) ^ (int)(Time.realtimeSinceStartup * 9999991f);
			}
			return UnityEngine.Random.value;
		}
	}

	public override void OnDestroy()
	{
		// A disabled slot skips destroying the debug material and also skips the base OnDestroy.
		if (!enabled)
		{
			return;
		}
		UnityEngine.Object.Destroy(mDebugLineMaterial);
		base.OnDestroy();
	}

	public override void Awake()
	{
		// A slot that is disabled at load removes itself, so it never builds instances.
		if (!enabled)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		base.Awake();
		// GetComponentsInChildren also counts this component, so a count above one means a second
		// slot on this object or on a child.
		if (base.gameObject.GetComponentsInChildren<AdSlot>().Length > 1)
		{
			DebugLog.LogError(base.name + " has more than one Ad Slot attached!");
		}
		// Line material used only by DrawRect; HideAndDontSave keeps it and its shader out of the
		// hierarchy and out of scene saves, which is why OnDestroy destroys it explicitly.
		mDebugLineMaterial = new Material("Shader \"Lines/Colored Blended\" { SubShader { Pass { BindChannels { Bind \"Color\",color } Blend SrcAlpha OneMinusSrcAlpha ZWrite Off Cull Front Fog { Mode Off } } } }")
		{
			hideFlags = HideFlags.HideAndDontSave
		};
		mDebugLineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		mTransform = transform;
		// Corners are built from the mesh only when none were stored; stored corners are used as
		// they are.
		if (AdRects.Count == 0)
		{
			CreateInstances();
		}
		// The i + 3 < Count test keeps a trailing partial group out; for example, 10 corners give
		// two instances and the last two corners are dropped.
		for (int i = 0; i + 3 < AdRects.Count; i += 4)
		{
			mAdInstances.Add(new AdInstance(AdRects.GetRange(i, 4)));
		}
	}

	public void SetInstanceLevel(int level)
	{
		foreach (AdInstance mActiveAdInstance in mActiveAdInstances)
		{
			// Only instances with Visible set receive the level.
			if (mActiveAdInstance.Visible)
			{
				mActiveAdInstance.SetLevel(level);
			}
		}
	}

	/// <summary>
	/// Tests the midpoint of the two points against inclusive x and y ranges, each given as (min,
	/// max).
	/// </summary>
	protected bool IsCentreInside(Vector2 point1, Vector2 point2, Vector2 xRange, Vector2 yRange)
	{
		Vector2 vector = (point1 + point2) * 0.5f;
		if (vector.x < xRange.x || vector.x > xRange.y || vector.y < yRange.x || vector.y > yRange.y)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Clears the accumulated exposure on every instance, whether active or parked.
	/// </summary>
	public void ResetInstances()
	{
		foreach (AdInstance mAdInstance in mAdInstances)
		{
			mAdInstance.Exposure.Clear();
		}
	}

	/// <summary>
	/// Returns without changes when the MeshFilter or AdGroup is missing or the mesh is null;
	/// otherwise it appends to AdRects without clearing it first.
	/// </summary>
	public void CreateInstances()
	{
		MeshFilter component = GetComponent<MeshFilter>();
		if (component == null || AdGroup == null)
		{
			return;
		}
		Mesh sharedMesh = component.sharedMesh;
		if (sharedMesh == null)
		{
			DebugLog.LogError("AdSlot on " + base.gameObject.name + " does not have a mesh!", base.gameObject);
			return;
		}
		DebugLog.Log(LogCat.DIGA, "CreateInstances from: " + component.name + " triangles=" + component.sharedMesh.triangles.Length);
		int[] triangles = sharedMesh.triangles;
		Vector2[] uv = sharedMesh.uv;
		Vector3[] vertices = sharedMesh.vertices;
		// UV corners of the ad rectangle built from AdrectUv0 and AdrectUv1 as (u0,v0), (u1,v0),
		// (u1,v1), (u0,v1); GetCorners receives them later.
		Vector2[] array = new Vector2[4]
		{
			new Vector2(AdGroup.AdrectUv0.x, AdGroup.AdrectUv0.y),
			new Vector2(AdGroup.AdrectUv1.x, AdGroup.AdrectUv0.y),
			new Vector2(AdGroup.AdrectUv1.x, AdGroup.AdrectUv1.y),
			new Vector2(AdGroup.AdrectUv0.x, AdGroup.AdrectUv1.y)
		};
		int num = int.MaxValue;
		int num2 = int.MinValue;
		int num3 = int.MaxValue;
		int num4 = int.MinValue;
		// Finds the range of integer UV tiles the vertices fall in; the cast truncates toward
		// zero, so negative coordinates are decremented, e.g. u = -0.3 gives tile -1 and u = 2.7
		// gives tile 2.
		for (int i = 0; i < vertices.Length; i++)
		{
			int num5 = (int)uv[i].x;
			if (uv[i].x < 0f)
			{
				num5--;
			}
			int num6 = (int)uv[i].y;
			if (uv[i].y < 0f)
			{
				num6--;
			}
			if (num5 < num)
			{
				num = num5;
			}
			if (num5 > num2)
			{
				num2 = num5;
			}
			if (num6 < num3)
			{
				num3 = num6;
			}
			if (num6 > num4)
			{
				num4 = num6;
			}
		}
		// Grid size in tiles; for example, tiles -1..2 across and 0..0 down give 4 × 1 = 4
		// buckets, one list of triangle groups per tile, indexed column + width × row.
		int num7 = num2 - num + 1;
		int num8 = num4 - num3 + 1;
		List<List<AdTriangleGroup>> list = new List<List<AdTriangleGroup>>();
		list.Capacity = num7 * num8;
		List<List<AdTriangleGroup>> list2 = list;
		for (int j = 0; j < list2.Capacity; j++)
		{
			list2.Add(new List<AdTriangleGroup>());
		}
		// The x and y bounds of the UV rectangle as (min, max); starting at (1, 0) lets the loop
		// lower the min and raise the max, which holds for a rectangle inside [0, 1].
		Vector2 vector = new Vector2(1f, 0f);
		Vector2 vector2 = new Vector2(1f, 0f);
		for (int k = 0; k < 4; k++)
		{
			if (vector.x > array[k].x)
			{
				vector.x = array[k].x;
			}
			if (vector.y < array[k].x)
			{
				vector.y = array[k].x;
			}
			if (vector2.x > array[k].y)
			{
				vector2.x = array[k].y;
			}
			if (vector2.y < array[k].y)
			{
				vector2.y = array[k].y;
			}
		}
		int num9 = triangles.Length / 3;
		for (int l = 0; l < num9; l++)
		{
			AdTriangleGroup ce = new AdTriangleGroup();
			int num10 = triangles[l * 3];
			int num11 = triangles[l * 3 + 1];
			int num12 = triangles[l * 3 + 2];
			// The centroid's fractional part places the triangle within its tile; a negative
			// fraction is raised by one, e.g. -0.3 becomes 0.7.
			Vector2 vector3 = (uv[num10] + uv[num11] + uv[num12]) / 3f;
			float num13 = vector3.x - (int)vector3.x;
			float num14 = vector3.y - (int)vector3.y;
			if (0f > num13)
			{
				num13 += 1f;
			}
			if (0f > num14)
			{
				num14 += 1f;
			}
			// A triangle whose centroid lies outside the rectangle is still kept if the midpoint
			// of any vertex and the centroid, moved by the same wrap, lies inside it.
			if (num13 < vector.x || num13 > vector.y || num14 < vector2.x || num14 > vector2.y)
			{
				bool flag = false;
				// wrap is the shift that moves the centroid into the unit tile, and it is applied
				// to each vertex as well.
				Vector2 wrap = new Vector2(num13, num14) - vector3;
				flag = flag || IsCentreInside(uv[num10] + wrap, vector3 + wrap, vector, vector2);
				flag = flag || IsCentreInside(uv[num11] + wrap, vector3 + wrap, vector, vector2);
				flag = flag || IsCentreInside(uv[num12] + wrap, vector3 + wrap, vector, vector2);
				if (!flag)
				{
					continue;
				}
			}
			ce.Vertices.Clear();
			ce.Vertices.Add(vertices[num10]);
			ce.Vertices.Add(vertices[num11]);
			ce.Vertices.Add(vertices[num12]);
			ce.Uvs.Clear();
			ce.Uvs.Add(uv[num10]);
			ce.Uvs.Add(uv[num11]);
			ce.Uvs.Add(uv[num12]);
			// Bucket column and row, floored the same way as the tile bounds; for example,
			// centroid u = -0.3 with minimum tile -1 gives column 0 - (-1) - 1 = 0.
			int num15 = (int)vector3.x - num;
			if (0f > vector3.x)
			{
				num15--;
			}
			int num16 = (int)vector3.y - num3;
			if (0f > vector3.y)
			{
				num16--;
			}
			// Triangles that land beyond the grid are dropped.
			int index = num15 + num7 * num16;
			if (index >= list2.Count)
			{
				continue;
			}
			bool flag2 = false;
			// A triangle joins the first group in its tile that accepts it through TryMerge;
			// otherwise it starts a new group.
			for (int m = 0; m < list2[index].Count; m++)
			{
				if (list2[index][m].TryMerge(ref ce))
				{
					flag2 = true;
					break;
				}
			}
			if (!flag2)
			{
				list2[index].Add(ce);
			}
		}
		// The second pass merges groups within each tile pairwise; a merged group is emptied so
		// later steps skip it, and an emptied group is not merged again.
		foreach (List<AdTriangleGroup> item in list2)
		{
			for (int n = 0; n < item.Count; n++)
			{
				for (int num17 = n + 1; num17 < item.Count; num17++)
				{
					if (item[num17].Vertices.Count <= 2)
					{
						continue;
					}
					AdTriangleGroup ce2 = item[num17];
					if (item[n].TryMerge(ref ce2))
					{
						item[num17].Vertices.Clear();
						item[num17].Uvs.Clear();
					}
				}
			}
		}
		foreach (List<AdTriangleGroup> item2 in list2)
		{
			foreach (AdTriangleGroup item3 in item2)
			{
				// Groups with fewer than three vertices are the ones emptied by the merge pass.
				if (item3.Vertices.Count < 3)
				{
					continue;
				}
				// Each surviving group adds four corners, in the order Awake later reads them.
				List<Vector3> list3 = item3.GetCorners(array);
				DebugLog.Assert(list3.Count == 4);
				foreach (Vector3 current3 in list3)
				{
					AdRects.Add(current3);
				}
			}
		}
	}

	/// <summary>
	/// Draws the closed outline 0-1-2-3-0 under an identity matrix, so the corners are used as
	/// world positions; it needs a render callback such as OnRenderObject.
	/// </summary>
	public void DrawRect(List<Vector3> adRect, Color color)
	{
		mDebugLineMaterial.SetPass(0);
		GL.PushMatrix();
		GL.MultMatrix(Matrix4x4.identity);
		GL.Begin(GL.LINES);
		GL.Color(color);
		GL.Vertex(adRect[0]);
		GL.Vertex(adRect[1]);
		GL.Vertex(adRect[1]);
		GL.Vertex(adRect[2]);
		GL.Vertex(adRect[2]);
		GL.Vertex(adRect[3]);
		GL.Vertex(adRect[3]);
		GL.Vertex(adRect[0]);
		GL.End();
		GL.PopMatrix();
	}

	public AdData BuildAd()
	{
		AdData ad = new AdData();
		if (ad == null)
		{
			DebugLog.LogWarning(LogCat.DIGA, "Cannot create an instance of Ad");
			return ad;
		}
		// Exposure is scaled by 1 / 0.1 = 10, or by 1 in developer mode; for example, 3 seconds
		// recorded at level 2 add 30 seconds to that level.
		float num = 1f / PERCENTAGE_OF_AD_INSTANCES_EVALUATED;
		if (DebugLog.FE)
		{
			num = 1f;
		}
		foreach (AdInstance mAdInstance in mAdInstances)
		{
			// Five exposure levels, 0 to 4, matching the range Telemetry passes to
			// SetInstanceLevel.
			for (int i = 0; i < 5; i++)
			{
				ad.AddSeconds(mAdInstance.Exposure.GetSeconds(i) * num, i);
				ad.AddViews(mAdInstance.Exposure.GetViews(i) * num, i);
			}
		}
		return ad;
	}

	/// <summary>
	/// Clears visibility and area so that Telemetry's next Update does not count this slot.
	/// </summary>
	public void OnBecameInvisible()
	{
		foreach (AdInstance mActiveAdInstance in mActiveAdInstances)
		{
			mActiveAdInstance.Visible = false;
		}
		VisibleArea = 0f;
	}

	public void OnRenderObject()
	{
		if (!DebugDrawAdRects)
		{
			return;
		}
		if (IsGuiAd)
		{
			if (Camera.current.tag != "Ads")
			{
				return;
			}
		}
		else if (Camera.current != Camera.main)
		{
			return;
		}
		foreach (AdInstance mActiveAdInstance in mActiveAdInstances)
		{
			// Red marks an instance with visible area and blue one without; only active instances
			// are drawn.
			Color color = ((!(mActiveAdInstance.GetVisibleArea() > 0f)) ? new Color(0f, 0f, 1f) : new Color(1f, 0f, 0f));
			DrawRect(mActiveAdInstance.Corners, color);
		}
	}

	public void OnWillRenderObject()
	{
		VisibleArea = 0f;
		// GUI ads are measured only by a camera tagged Ads, and other ads only by the main camera;
		// any other camera leaves VisibleArea at zero for its pass.
		if (IsGuiAd)
		{
			if (Camera.current.tag != "Ads")
			{
				return;
			}
		}
		else if (Camera.current != Camera.main)
		{
			return;
		}
		// The first qualifying render caches the camera's transform and applies this object's
		// transform to every instance once.
		if (mCamTransform == null)
		{
			mCamTransform = Camera.current.transform;
			foreach (AdInstance mAdInstance in mAdInstances)
			{
				mAdInstance.ApplyTransform(mTransform);
			}
		}
		float num = DebugLog.GetTime();
		// The first measured frame, or a clock that went backwards, only records the time, so the
		// elapsed time passed to UpdateVisibility is never negative.
		if (mLastTime == 0f || mLastTime > num)
		{
			mLastTime = num;
			return;
		}
		CheckForVisibility();
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.current);
		float num2 = num - mLastTime;
		List<AdInstance> list = new List<AdInstance>();
		foreach (AdInstance mActiveAdInstance in mActiveAdInstances)
		{
			mActiveAdInstance.UpdateVisibility(mTransform, planes, num2);
			VisibleArea += mActiveAdInstance.GetVisibleArea();
			// An instance that is not visible and whose SquaredDistance exceeds 2·ViewDistance² is parked; it is removed
			// after the loop because the list cannot change while it is enumerated.
			if (!mActiveAdInstance.Visible && mActiveAdInstance.SquaredDistance > mActiveAdInstance.ViewDistance * mActiveAdInstance.ViewDistance * 2f)
			{
				mActiveAdInstance.Parked = true;
				list.Add(mActiveAdInstance);
			}
		}
		foreach (AdInstance item in list)
		{
			mActiveAdInstances.Remove(item);
		}
		mLastTime = num;
	}

	private void CheckForVisibility()
	{
		Vector3 position = mCamTransform.position;
		// Checks about a tenth of the instances per call: indices mCounter, mCounter + 10,
		// mCounter + 20 and so on, with mCounter cycling from 0 to 9, so each instance is checked
		// once every ten calls; for example, 25 instances with mCounter 3 check 3, 13 and 23.
		int num = 10;
		int count = mAdInstances.Count;
		int num2 = count / num + 1;
		for (int i = 0; i <= num2; i++)
		{
			int num3 = i * num + mCounter;
			if (num3 >= count)
			{
				continue;
			}
			AdInstance bxVar = mAdInstances[i * num + mCounter];
			// Only parked instances are considered here; active ones are handled in
			// OnWillRenderObject.
			if (!bxVar.Parked)
			{
				continue;
			}
			float num4 = bxVar.ViewDistance * bxVar.ViewDistance;
			float sqrMagnitude = (bxVar.Centre - position).sqrMagnitude;
			// A parked instance comes back within the same 2·ViewDistance² squared distance used to park it.
			if (sqrMagnitude < num4 * 2f)
			{
				bxVar.Parked = false;
				mActiveAdInstances.AddLast(bxVar);
			}
		}
		mCounter++;
		if (mCounter >= num)
		{
			mCounter = 0;
		}
	}
}
