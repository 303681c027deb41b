using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Ads;
using B;
using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// A screen or mode: a component of the framework object, open while enabled. One instance per
/// class; GetState&lt;T&gt;() returns the most-derived class deriving from T.
/// </summary>
public class State : ControlNode
{
	private static readonly Dictionary<Type, State> states = new Dictionary<Type, State>();
	private static readonly List<State> registered = new List<State>();
	private static Type[] types;
	private static GameObject host;
	internal static bool blocked;

	public bool IsModal;
	public State PreviousState;
	private Control layout;
	private bool lateDone = true;
	private bool closing;

	public static T GetState<T>() where T : State
	{
		return (T)Get(typeof(T));
	}

	private static State Get(Type t)
	{
		State s;
		if (states.TryGetValue(t, out s) && s)
		{
			return s;
		}
		if (types == null)
		{
			types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).Where(x => x.IsSubclassOf(typeof(State)) && !x.IsAbstract).OrderBy(x => x.FullName, StringComparer.Ordinal).ToArray();
		}
		Type impl = types.Where(t.IsAssignableFrom).OrderByDescending(Depth).FirstOrDefault() ?? t;
		if (!states.TryGetValue(impl, out s) || !s)
		{
			host = host ? host : new GameObject("Framework");
			s = (State)host.AddComponent(impl);
			if (!registered.Contains(s))
			{
				s.enabled = false;
				Register(s);
			}
		}
		states[t] = s;
		return s;
	}

	private static Type[] Types(Assembly assembly)
	{
		try
		{
			return assembly.GetTypes();
		}
		catch (ReflectionTypeLoadException e)
		{
			return e.Types.Where(x => x != null).ToArray();
		}
	}

	private static int Depth(Type t)
	{
		int d = 0;
		for (; t != null; t = t.BaseType)
		{
			d++;
		}
		return d;
	}

	/// <summary>Registers a state created outside GetState (the root, made by the host).</summary>
	protected static void Register(State s)
	{
		host = host ? host : s.gameObject;
		registered.Add(s);
		states[s.GetType()] = s;
	}

	/// <summary>Open states, parents before children.</summary>
	public static List<State> Open()
	{
		List<State> list = new List<State>();
		foreach (State s in registered.ToArray())
		{
			if (s && s.enabled && s.parent == null)
			{
				s.Collect(list);
			}
		}
		return list;
	}

	private void Collect(List<State> list)
	{
		list.Add(this);
		foreach (ControlNode n in Children.ToArray())
		{
			(n as State)?.Collect(list);
		}
	}

	/// <summary>True while a layout below an open modal (IsModal) state is drawn.</summary>
	public static bool IsInputBlocked()
	{
		return blocked;
	}

	public void AddChild<T>() where T : State
	{
		AddChild(GetState<T>());
	}

	public void AddChild(State child)
	{
		if (child.parent == this && child.enabled)
		{
			return;
		}
		if (child.enabled)
		{
			child.Close();
		}
		child.parent = this;
		Children.Add(child);
		child.Enter();
	}

	private void Enter()
	{
		hidden = false;
		closing = false;
		lateDone = false;
		enabled = true;
		OnEnable2();
		Late();
	}

	/// <summary>Runs OnLateEnable once no requested scene is still loading.</summary>
	internal void Late()
	{
		if (!lateDone && enabled && !Application.isLoadingLevel)
		{
			lateDone = true;
			OnLateEnable();
		}
	}

	public void ChangeState<T>() where T : State
	{
		ChangeState(GetState<T>());
	}

	/// <summary>Replaces this state by the target in the parent's slot, without telling the parent.</summary>
	public void ChangeState(State target)
	{
		ControlNode p = parent;
		int slot = p != null ? p.Children.IndexOf(this) : -1;
		Leave();
		if (target.enabled)
		{
			target.Close();
		}
		target.PreviousState = this;
		target.parent = p;
		if (p != null)
		{
			p.Children.Insert(Math.Min(Math.Max(slot, 0), p.Children.Count), target);
		}
		target.Enter();
	}

	private void Leave()
	{
		closing = true;
		CloseChildren();
		if (enabled)
		{
			OnDisable2();
		}
		enabled = false;
		closing = false;
		if (parent != null)
		{
			parent.Children.Remove(this);
		}
		parent = null;
	}

	/// <summary>Closes this state: children, OnDisable2, detach, then parent.OnChildClosed.</summary>
	public void Close()
	{
		if (!enabled && parent == null)
		{
			return;
		}
		State p = parent as State;
		Leave();
		if (p != null && !p.closing)
		{
			p.OnChildClosed(this);
		}
	}

	/// <summary>Closes a child.</summary>
	public void CloseChild(ControlNode child)
	{
		if (child.GetParent() == this)
		{
			(child as State)?.Close();
		}
	}

	public ControlNode GetChild(int index)
	{
		return index >= 0 && index < Children.Count ? Children[index] : null;
	}

	/// <summary>Closes all children.</summary>
	public void CloseChildren()
	{
		foreach (ControlNode n in Children.ToArray())
		{
			(n as State)?.Close();
		}
	}

	public Control FindControl()
	{
		return layout;
	}

	/// <summary>Applies a layout and binds every public Control field to the control with that id.</summary>
	public void ApplyLayout(JumpSettings root)
	{
		layout = root as Control;
		if (layout == null)
		{
			return;
		}
		layout.Owner = this;
		for (Type t = GetType(); t != typeof(State); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				if (typeof(Control).IsAssignableFrom(f.FieldType))
				{
					Control c = layout.GetControlById<Control>(f.Name);
					f.SetValue(this, f.FieldType.IsInstanceOfType(c) ? c : null);
				}
			}
		}
	}

	/// <summary>Requests a scene; OnLateEnable waits until it has loaded.</summary>
	public void LoadScene(string scene, bool activate)
	{
		Application.LoadLevelAdditive(scene);
	}

	public List<T> AddNodes<T>(GameObject root) where T : Component
	{
		return root != null ? new List<T>(root.GetComponentsInChildren<T>()) : new List<T>();
	}

	/// <summary>
	/// Fills the list with the live T scripts (add is not called for these), then adds later ones
	/// and calls add, and removes those that go and calls remove, until this state is destroyed.
	/// </summary>
	protected void RegisterScriptList<T>(List<T> list, Action<T> add, Action<T> remove) where T : SlotBehaviour
	{
		Action<SlotBehaviour> added = null, removed = null;
		added = s =>
		{
			T t = s as T;
			if (!this)
			{
				SlotBehaviour.Added -= added;
			}
			else if (t != null && enabled && !list.Contains(t))
			{
				list.Add(t);
				add(t);
			}
		};
		removed = s =>
		{
			T t = s as T;
			if (!this)
			{
				SlotBehaviour.Removed -= removed;
			}
			else if (t != null && list.Remove(t))
			{
				remove(t);
			}
		};
		foreach (SlotBehaviour s in SlotBehaviour.Live)
		{
			T t = s as T;
			if (t && !list.Contains(t))
			{
				list.Add(t);
			}
		}
		SlotBehaviour.Added += added;
		SlotBehaviour.Removed += removed;
	}

	public virtual void OnEnable2()
	{
	}

	protected virtual void OnLateEnable()
	{
	}

	public virtual void OnDisable2()
	{
	}

	public virtual void OnChildClosed(ControlNode child)
	{
	}

	public virtual void OnEvent(object evt, ref bool handled)
	{
	}

	public virtual void HandleCommandResult(object response)
	{
	}

	public virtual void OnBackRequested(ref bool handled)
	{
	}

	public virtual void Update()
	{
	}
}
