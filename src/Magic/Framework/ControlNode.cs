using System.Collections.Generic;
using UnityEngine;

/// <summary>A node of the state tree: its open children (Children), its parent, and the event broadcast.</summary>
public class ControlNode : MonoBehaviour
{
	public class ResponseEvent
	{
		public string Reply;
	}

	public readonly List<ControlNode> Children = new List<ControlNode>();
	internal ControlNode parent;
	internal bool hidden;

	public ControlNode GetParent()
	{
		return parent;
	}

	/// <summary>Open.</summary>
	public bool IsVisible()
	{
		return enabled;
	}

	/// <summary>Stops drawing the node's layout until it is opened again.</summary>
	public void Hide()
	{
		hidden = true;
	}

	/// <summary>Calls OnEvent synchronously on every open state.</summary>
	public static void Broadcast(object evt, bool all)
	{
		bool handled = false;
		foreach (State s in State.Open())
		{
			s.OnEvent(evt, ref handled);
		}
	}
}
