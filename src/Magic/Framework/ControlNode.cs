using System.Collections.Generic;
using UnityEngine;

/// <summary>A node of the state tree: its open children (EV), its parent, and the event broadcast.</summary>
public class ControlNode : MonoBehaviour
{
	public class ResponseEvent
	{
		public string eE;
	}

	public readonly List<ControlNode> EV = new List<ControlNode>();
	internal ControlNode parent;
	internal bool hidden;

	public ControlNode c()
	{
		return parent;
	}

	/// <summary>Open.</summary>
	public bool h()
	{
		return enabled;
	}

	/// <summary>Stops drawing the node's layout until it is opened again.</summary>
	public void Hide()
	{
		hidden = true;
	}

	/// <summary>Calls OnEvent synchronously on every open state.</summary>
	public static void a(object evt, bool all)
	{
		bool handled = false;
		foreach (State s in State.Open())
		{
			s.OnEvent(evt, ref handled);
		}
	}
}
