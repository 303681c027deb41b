// Stand-in for the Unity 4 engine (not the engine): objects, components and behaviours.
using System;

namespace UnityEngine
{
public enum HideFlags
{
	HideAndDontSave = 13
}

public class Object
{
	internal bool destroyed;
	private string objectName = "";

	public string name
	{
		get { return this is Component c && c.gameObject != null ? c.gameObject.name : objectName; }
		set
		{
			if (this is Component c && c.gameObject != null)
			{
				c.gameObject.name = value;
			}
			else
			{
				objectName = value;
			}
		}
	}

	public HideFlags hideFlags { get; set; }

	public static implicit operator bool(Object o)
	{
		return !(o is null) && !o.destroyed;
	}

	public static bool operator ==(Object a, Object b)
	{
		bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
		return an || bn ? an && bn : ReferenceEquals(a, b);
	}

	public static bool operator !=(Object a, Object b)
	{
		return !(a == b);
	}

	public override bool Equals(object o)
	{
		return o is Object x ? this == x : o == null && destroyed;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public override string ToString()
	{
		return name + " (" + GetType().FullName + ")";
	}

	public static void Destroy(Object o)
	{
		if (o && !Engine.pendingDestroy.Contains(o))
		{
			Engine.pendingDestroy.Add(o);
		}
	}

	public static void DestroyImmediate(Object o)
	{
		if (!o)
		{
			return;
		}
		if (o is GameObject g)
		{
			g.DestroyNow();
		}
		else if (o is Component c && c.gameObject != null)
		{
			if (c is Transform)
			{
				// A Transform is silently left in place here; Unity refuses the same call and logs
				// an error.
				return;
			}
			if (c is MonoBehaviour b)
			{
				Engine.Sync(b, true);
				if (b.awoken)
				{
					Engine.Send(b, "OnDestroy");
				}
				Engine.behaviours.Remove(b);
			}
			c.gameObject.components.Remove(c);
		}
		o.destroyed = true;
	}

	public static Object Instantiate(Object original)
	{
		// Only a GameObject can be cloned; any other Object throws an InvalidCastException here,
		// whereas Unity also clones components and assets.
		return ((GameObject)original).Clone();
	}

	internal virtual void Cloned()
	{
	}

	internal object MemberwiseCloneInternal()
	{
		return MemberwiseClone();
	}
}

public class Component : Object
{
	[ThreadStatic]
	internal static GameObject creating;
	public GameObject gameObject { get; internal set; }

	public Component()
	{
		gameObject = creating;
	}

	public Transform transform
	{
		get { return gameObject?.transform; }
	}

	public string tag
	{
		get { return gameObject.tag; }
	}

	public T GetComponent<T>() where T : Component
	{
		return gameObject.GetComponent<T>();
	}

}

public class Behaviour : Component
{
	private bool isEnabled = true;

	public bool enabled
	{
		get { return isEnabled; }
		set
		{
			if (isEnabled == value)
			{
				return;
			}
			isEnabled = value;
			if (this is MonoBehaviour b)
			{
				Engine.Sync(b);
			}
		}
	}
}

public class MonoBehaviour : Behaviour
{
	internal bool awoken;
	internal bool started;
	internal bool live;
}

public class ScriptableObject : Object
{
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class AddComponentMenu : Attribute
{
	public AddComponentMenu(string menuName)
	{
	}
}
}
