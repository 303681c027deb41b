using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// Per frame: timers, late enables, Escape/Return for the top-most open state; in OnGUI the
/// layouts of the open states, drawn parents first (input events go to the top-most first), then
/// the deferred click PendingClick. Its object receives the Facebook plug-in's replies (OnResponse).
/// </summary>
public class GameLoop : MonoBehaviour
{
	private static GameLoop instance;
	public Action PendingClick;
	private int width;
	private int height;

	public static GameLoop Get()
	{
		return instance;
	}

	private void Awake()
	{
		instance = this;
		Scheduler.CancelAll();
	}

	private void Update()
	{
		Scheduler.Tick(Time.deltaTime);
		List<State> open = State.Open();
		foreach (State s in open)
		{
			s.Late();
		}
		bool escape = Input.GetKeyDown(KeyCode.Escape);
		if (open.Count == 0 || !escape && !Input.GetKeyDown(KeyCode.Return))
		{
			return;
		}
		bool handled = false;
		if (escape)
		{
			open[open.Count - 1].OnBackRequested(ref handled);
		}
		object evt = escape ? new KeyDownEvent() : new MouseDownEvent();
		for (int i = open.Count - 1; i >= 0 && !handled; i--)
		{
			Control root = open[i].FindControl();
			if (root != null && open[i].IsVisible())
			{
				if (root.IsLayoutPending())
				{
					root.PerformLayout();
				}
				root.Key(evt, ref handled);
			}
		}
	}

	/// <summary>A reply of the Facebook plug-in (UnitySendMessage), broadcast for FacebookBridge.</summary>
	private void OnResponse(string reply)
	{
		ControlNode.Broadcast(new ControlNode.ResponseEvent { Reply = reply }, true);
	}

	private void OnGUI()
	{
		List<State> open = State.Open();
		bool resized = width != Screen.width || height != Screen.height;
		width = Screen.width;
		height = Screen.height;
		int modal = open.FindLastIndex(s => s.IsModal);
		Event e = Event.current;
		bool input = e != null && e.type != EventType.Repaint && e.type != EventType.Layout;
		for (int k = 0; k < open.Count; k++)
		{
			int i = input ? open.Count - 1 - k : k;
			Control root = open[i].FindControl();
			if (root == null || open[i].hidden || !open[i].IsVisible())
			{
				continue;
			}
			if (resized || root.IsLayoutPending())
			{
				root.PerformLayout();
			}
			State.blocked = i < modal;
			root.Draw(true);
			GUI.enabled = true;
		}
		State.blocked = false;
		Action click = PendingClick;
		PendingClick = null;
		if (click != null)
		{
			click();
		}
	}
}

/// <summary>Timers run by the game loop. CancelAll() cancels every pending call.</summary>
public static class Scheduler
{
	private class Job
	{
		public Action<int> Run;
		public double Due;
		public double Step;
		public int Tick;
		public int Count;
	}

	private static readonly List<Job> jobs = new List<Job>();
	private static double now;

	public static void Schedule(Action action, double delay)
	{
		Schedule(i => action(), delay, 0.0, 1);
	}

	/// <summary>Calls action with ticks 0..count-1, the first after first seconds, then every interval.</summary>
	public static void Schedule(Action<int> action, double first, double interval, int count)
	{
		jobs.Add(new Job { Run = action, Due = now + first, Step = interval, Count = count });
	}

	public static void CancelAll()
	{
		jobs.Clear();
	}

	internal static void Tick(double dt)
	{
		now += dt;
		foreach (Job j in jobs.ToArray())
		{
			while (jobs.Contains(j) && j.Due <= now)
			{
				int tick = j.Tick++;
				j.Due += j.Step;
				if (j.Tick >= j.Count)
				{
					jobs.Remove(j);
				}
				j.Run(tick);
			}
		}
	}
}
