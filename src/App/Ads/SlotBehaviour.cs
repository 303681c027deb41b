using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Ads
{
/// <summary>
/// Base of scripts that register themselves while alive; State.RegisterScriptList follows Live
/// through Added/Removed.
/// </summary>
public class SlotBehaviour : MonoBehaviour
{
	public static readonly List<SlotBehaviour> Live = new List<SlotBehaviour>();

	public static event Action<SlotBehaviour> Added;

	public static event Action<SlotBehaviour> Removed;

	public virtual void Awake()
	{
		Live.Add(this);
		if (Added != null)
		{
			Added(this);
		}
	}

	public virtual void OnDestroy()
	{
		if (Live.Remove(this) && Removed != null)
		{
			Removed(this);
		}
	}
}
}
