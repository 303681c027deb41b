// Stand-in for the Unity 4 engine (not the engine): the transform hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
public class Transform : Component, IEnumerable
{
	internal readonly List<Transform> children = new List<Transform>();
	private Transform parentValue;
	public Vector3 localPosition { get; set; }
	public Quaternion localRotation { get; set; } = Quaternion.identity;

	public Transform parent
	{
		get { return parentValue; }
		set
		{
			Vector3 p = position;
			Quaternion r = rotation;
			SetParentRaw(value);
			position = p;
			rotation = r;
		}
	}

	internal void SetParentRaw(Transform value)
	{
		parentValue?.children.Remove(this);
		parentValue = value;
		value?.children.Add(this);
	}

	public Vector3 position
	{
		get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
		set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
	}

	public Quaternion rotation
	{
		get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
		set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
	}

	public Vector3 forward
	{
		get { return rotation * Vector3.forward; }
	}

	public Vector3 right
	{
		get { return rotation * Vector3.right; }
	}

	public Vector3 up
	{
		get { return rotation * Vector3.up; }
	}

	public Vector3 TransformPoint(Vector3 p)
	{
		p = localPosition + localRotation * p;
		return parentValue == null ? p : parentValue.TransformPoint(p);
	}

	public Vector3 InverseTransformPoint(Vector3 p)
	{
		if (parentValue != null)
		{
			p = parentValue.InverseTransformPoint(p);
		}
		return Quaternion.Inverse(localRotation) * (p - localPosition);
	}

	public Vector3 TransformDirection(Vector3 d)
	{
		return rotation * d;
	}

	public int childCount
	{
		get { return children.Count; }
	}

	public Transform GetChild(int index)
	{
		return children[index];
	}

	public Transform Find(string path)
	{
		// Only direct children whose name equals the whole string match; Unity's Find also follows
		// slash-separated paths down to deeper descendants.
		return children.Find(c => c.name == path);
	}

	public IEnumerator GetEnumerator()
	{
		return children.ToArray().GetEnumerator();
	}
}
}
