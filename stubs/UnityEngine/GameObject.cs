// Stand-in for the Unity 4 engine (not the engine): game objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
/// <summary>
/// Objects and scripts live in the shared lists that Engine keeps. A script gets Awake as soon as
/// its object is active in the hierarchy, and later activation changes only switch it between live
/// and idle. Neither this file nor the frame loop sends OnEnable or OnDisable, unlike Unity.
/// </summary>
public sealed class GameObject : Object
{
	internal readonly List<Component> components = new List<Component>();
	private bool activeSelfValue = true;

	public GameObject(string name, params Type[] components)
	{
		this.name = name;
		Engine.objects.Add(this);
		AddComponent(typeof(Transform));
		foreach (Type t in components)
		{
			AddComponent(t);
		}
	}

	public Transform transform
	{
		get { return (Transform)components[0]; }
	}

	/// <summary>
	/// Any string is accepted, unlike Unity, which throws for a tag not defined in the project.
	/// </summary>
	public string tag { get; set; } = "Untagged";
	public int layer { get; set; }

	public bool activeInHierarchy
	{
		get { return activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
	}

	public bool active
	{
		get { return activeInHierarchy; }
		set { SetActive(value); }
	}

	public void SetActive(bool value)
	{
		if (value == activeSelfValue)
		{
			return;
		}
		List<GameObject> all = new List<GameObject>();
		Collect(all);
		bool[] was = all.ConvertAll(g => g.activeInHierarchy).ToArray();
		activeSelfValue = value;
		for (int i = 0; i < all.Count; i++)
		{
			if (was[i] != all[i].activeInHierarchy)
			{
				all[i].ActiveChanged(!was[i]);
			}
		}
	}

	public void SetActiveRecursively(bool state)
	{
		SetActive(state);
		foreach (Transform child in transform)
		{
			child.gameObject.SetActiveRecursively(state);
		}
	}

	private void Collect(List<GameObject> all)
	{
		all.Add(this);
		foreach (Transform child in transform)
		{
			child.gameObject.Collect(all);
		}
	}

	private void ActiveChanged(bool nowActive)
	{
		foreach (Component c in components.ToArray())
		{
			if (c is MonoBehaviour b && !b.destroyed)
			{
				if (!b.awoken && nowActive)
				{
					Wake(b);
				}
				else
				{
					Engine.Sync(b);
				}
			}
		}
	}

	private void Wake(MonoBehaviour b)
	{
		b.awoken = true;
		Engine.Send(b, "Awake");
		Engine.Sync(b);
	}

	public T AddComponent<T>() where T : Component
	{
		return (T)AddComponent(typeof(T));
	}

	public Component AddComponent(Type type)
	{
		Component c = Create(type);
		if (c is MonoBehaviour b && activeInHierarchy)
		{
			Wake(b);
		}
		return c;
	}

	private Component Create(Type type)
	{
		GameObject previous = Component.creating;
		Component.creating = this;
		try
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b)
			{
				Engine.behaviours.Add(b);
			}
			return c;
		}
		finally
		{
			Component.creating = previous;
		}
	}

	public T GetComponent<T>() where T : Component
	{
		return (T)GetComponent(typeof(T));
	}

	public Component GetComponent(Type type)
	{
		return components.Find(c => type.IsInstanceOfType(c));
	}

	public Component GetComponent(string type)
	{
		return components.Find(c => c.GetType().Name == type);
	}

	public T[] GetComponentsInChildren<T>() where T : Component
	{
		return Array.ConvertAll(GetComponentsInChildren(typeof(T)), c => (T)c);
	}

	public Component[] GetComponentsInChildren(Type type)
	{
		List<GameObject> all = new List<GameObject>();
		Collect(all);
		List<Component> found = new List<Component>();
		foreach (GameObject g in all)
		{
			if (g.activeInHierarchy)
			{
				found.AddRange(g.components.FindAll(c => type.IsInstanceOfType(c)));
			}
		}
		return found.ToArray();
	}

	public Animation animation
	{
		get { return GetComponent<Animation>(); }
	}

	public AudioSource audio
	{
		get { return GetComponent<AudioSource>(); }
	}

	public Renderer renderer
	{
		get { return GetComponent<Renderer>(); }
	}

	public Rigidbody rigidbody
	{
		get { return GetComponent<Rigidbody>(); }
	}

	public Camera camera
	{
		get { return GetComponent<Camera>(); }
	}

	/// <summary>Calls the method on every script of this object (as a plug-in's UnitySendMessage does).</summary>
	public void SendMessage(string methodName, object value)
	{
		// A method name that no script answers is silently skipped, unlike Unity's default, which
		// logs an error for a missing receiver.
		foreach (Component c in components.ToArray())
		{
			if (c is MonoBehaviour b)
			{
				Engine.Send(b, methodName, value);
			}
		}
	}

	public static GameObject Find(string name)
	{
		// This matches the whole name only; unlike Unity, a path with slashes is not resolved
		// through children.
		return Engine.objects.Find(g => g.name == name && g.activeInHierarchy);
	}

	/// <summary>
	/// An undefined tag gives an empty array here, unlike Unity, which throws.
	/// </summary>
	public static GameObject[] FindGameObjectsWithTag(string tag)
	{
		return Engine.objects.FindAll(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}

	internal void DestroyNow()
	{
		foreach (Component c in components.ToArray())
		{
			if (c is MonoBehaviour b)
			{
				Engine.Sync(b, true);
			}
		}
		foreach (Component c in components.ToArray())
		{
			if (c is MonoBehaviour b)
			{
				if (b.awoken)
				{
					Engine.Send(b, "OnDestroy");
				}
				Engine.behaviours.Remove(b);
			}
		}
		foreach (Transform child in transform.children.ToArray())
		{
			child.gameObject.DestroyNow();
		}
		transform.SetParentRaw(null);
		foreach (Component c in components)
		{
			c.destroyed = true;
		}
		destroyed = true;
		Engine.objects.Remove(this);
	}

	internal GameObject Clone()
	{
		Dictionary<Object, Object> map = new Dictionary<Object, Object>();
		GameObject copy = CloneTree(map, null);
		copy.name = name + "(Clone)";
		foreach (KeyValuePair<Object, Object> pair in map)
		{
			if (pair.Value is Component c && !(c is Transform))
			{
				Remap(c, map);
			}
		}
		foreach (KeyValuePair<Object, Object> pair in map)
		{
			if (pair.Value is MonoBehaviour b && b.gameObject.activeInHierarchy && !b.awoken)
			{
				b.gameObject.Wake(b);
			}
		}
		return copy;
	}

	private GameObject CloneTree(Dictionary<Object, Object> map, Transform parent)
	{
		GameObject g = new GameObject(name) { tag = tag, layer = layer, activeSelfValue = activeSelfValue };
		map[this] = g;
		Transform t = g.transform;
		t.SetParentRaw(parent);
		t.localPosition = transform.localPosition;
		t.localRotation = transform.localRotation;
		map[transform] = t;
		for (int i = 1; i < components.Count; i++)
		{
			Component c = (Component)components[i].MemberwiseCloneInternal();
			c.gameObject = g;
			if (c is MonoBehaviour b)
			{
				b.awoken = b.started = b.live = false;
				Engine.behaviours.Add(b);
			}
			c.Cloned();
			g.components.Add(c);
			map[components[i]] = c;
		}
		foreach (Transform child in transform)
		{
			child.gameObject.CloneTree(map, t);
		}
		return g;
	}

	private static void Remap(Component c, Dictionary<Object, Object> map)
	{
		for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				object v = f.GetValue(c);
				if (v is Object o && map.TryGetValue(o, out Object m))
				{
					f.SetValue(c, m);
				}
				else if (v is IList list && (v is Array || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
				{
					IList copy = v is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(f.FieldType, list);
					for (int i = 0; i < copy.Count; i++)
					{
						if (copy[i] is Object e && map.TryGetValue(e, out Object me))
						{
							copy[i] = me;
						}
					}
					f.SetValue(c, copy);
				}
			}
		}
	}
}
}
