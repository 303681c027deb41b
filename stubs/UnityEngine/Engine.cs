// Stand-in for the Unity 4 engine (not the engine): the host's driving surface (frames, input, screen, platform).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
/// <summary>
/// Frame runs one whole frame in a fixed order: deferred destroys, Start, Update, animation,
/// LateUpdate, camera callbacks, one OnGUI pass per queued input event and a closing Repaint pass,
/// then one-frame input is cleared. Unlike Unity's loop, it sends no FixedUpdate and no Layout
/// event before OnGUI, and time advances only by the step the host passes in, times timeScale.
/// </summary>
public static class Engine
{
	internal static readonly List<GameObject> objects = new List<GameObject>();
	internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
	internal static readonly List<Object> pendingDestroy = new List<Object>();
	private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
	internal static readonly Stopwatch clock = Stopwatch.StartNew();
	internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
	internal static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
	internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
	internal static readonly List<Event> guiEvents = new List<Event>();
	private static bool tapped;

	public static int ScreenWidth = 1024;
	public static int ScreenHeight = 768;
	public static RuntimePlatform Platform = RuntimePlatform.WindowsEditor;
	/// <summary>False: plug-ins answer as on a device, later, through a message to a named object.</summary>
	public static bool IsEditor = true;
	public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "SkiJumpingData");
	public static Vector3 MousePosition;
	public static readonly List<string> OpenedUrls = new List<string>();
	/// <summary>Methods called on Android Java objects, in order.</summary>
	public static readonly List<string> AndroidCalls = new List<string>();
	public static readonly List<Exception> Errors = new List<Exception>();
	public static readonly List<GuiEntry> Drawn = new List<GuiEntry>();
	public static Action<string> SceneLoader;
	public static Func<string, Type, Object> AssetLoader;

	public static void Frame(float dt)
	{
		Flush();
		Time.frameCount++;
		Time.deltaTime = dt * Time.timeScale;
		Time.time += Time.deltaTime;
		foreach (MonoBehaviour b in Live())
		{
			if (!b.started && Live(b))
			{
				b.started = true;
				Send(b, "Start");
			}
		}
		Broadcast("Update");
		foreach (GameObject g in objects.ToArray())
		{
			Animation a = g.activeInHierarchy ? g.GetComponent<Animation>() : null;
			if (a && a.enabled)
			{
				a.Advance(Time.deltaTime);
			}
		}
		Broadcast("LateUpdate");
		Flush();
		Render();
		foreach (Event e in guiEvents.ToArray())
		{
			Gui(e);
		}
		Drawn.Clear();
		Gui(new Event { type = EventType.Repaint, mousePosition = GuiMouse });
		Event.current = null;
		Flush();
		down.Clear();
		up.Clear();
		mouseHeld[0] &= !tapped;
		tapped = false;
		Array.Clear(mouseDown);
		Array.Clear(mouseUp);
		axes.Clear();
		guiEvents.Clear();
	}

	public static void Reset()
	{
		foreach (GameObject g in objects.ToArray())
		{
			if (g.transform.parent == null)
			{
				Object.DestroyImmediate(g);
			}
		}
		pendingDestroy.Clear();
		held.Clear();
		Array.Clear(mouseHeld);
		Time.time = Time.deltaTime = 0f;
		Time.frameCount = 0;
		Time.timeScale = 1f;
		Drawn.Clear();
		Errors.Clear();
		OpenedUrls.Clear();
		AndroidCalls.Clear();
	}

	public static void Broadcast(string message, object arg = null)
	{
		foreach (MonoBehaviour b in Live())
		{
			if (Live(b))
			{
				Send(b, message, arg);
			}
		}
	}

	private static void Gui(Event e)
	{
		Event.current = e;
		GUI.Reset();
		Broadcast("OnGUI");
	}

	private static void Render()
	{
		List<Camera> cams = new List<Camera>();
		foreach (GameObject g in objects)
		{
			Camera c = g.activeInHierarchy ? g.GetComponent<Camera>() : null;
			if (c && c.enabled)
			{
				cams.Add(c);
			}
		}
		// Cameras run in the order their objects were created, unlike Unity, which orders them by
		// depth.
		foreach (Camera c in cams)
		{
			Camera.current = c;
			foreach (MonoBehaviour b in Live())
			{
				Renderer r = b.gameObject.renderer;
				if (Live(b) && r && r.enabled)
				{
					// This is sent for each camera with no visibility test, unlike Unity, which
					// sends it only when the object is visible to that camera.
					Send(b, "OnWillRenderObject");
				}
			}
			Broadcast("OnRenderObject");
		}
		Camera.current = null;
	}

	private static MonoBehaviour[] Live()
	{
		return behaviours.ToArray();
	}

	private static bool Live(MonoBehaviour b)
	{
		return b.live && !b.destroyed;
	}

	internal static void Sync(MonoBehaviour b, bool dying = false)
	{
		b.live = !dying && b.awoken && b.enabled && !b.destroyed && b.gameObject != null && b.gameObject.activeInHierarchy;
	}

	internal static void Flush()
	{
		while (pendingDestroy.Count > 0)
		{
			Object o = pendingDestroy[0];
			pendingDestroy.RemoveAt(0);
			Object.DestroyImmediate(o);
		}
	}

	public static void Send(MonoBehaviour b, string message, object arg = null)
	{
		Type type = b.GetType();
		if (!messages.TryGetValue((type, message), out MethodInfo m))
		{
			for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					ParameterInfo[] ps = mi.GetParameters();
					if (mi.Name == message && (ps.Length == 0 || ps.Length == 1 && (ps[0].ParameterType == typeof(bool) || ps[0].ParameterType == typeof(string)) && m == null))
					{
						m = mi;
					}
				}
			}
			messages[(type, message)] = m;
		}
		if (m == null)
		{
			return;
		}
		try
		{
			m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg ?? false });
		}
		catch (TargetInvocationException e)
		{
			Report(e.InnerException);
		}
	}

	internal static void Report(Exception e)
	{
		Errors.Add(e);
		Console.Error.WriteLine(e);
	}

	internal static Vector2 GuiMouse
	{
		get { return new Vector2(MousePosition.x, ScreenHeight - MousePosition.y); }
	}

	public static void KeyDown(KeyCode key)
	{
		held.Add(key);
		down.Add(key);
		guiEvents.Add(new Event { type = EventType.KeyDown, keyCode = key, mousePosition = GuiMouse });
	}

	public static void KeyUp(KeyCode key)
	{
		held.Remove(key);
		up.Add(key);
		guiEvents.Add(new Event { type = EventType.KeyUp, keyCode = key, mousePosition = GuiMouse });
	}

	public static void TypeText(string text)
	{
		foreach (char c in text)
		{
			KeyCode k = c == '\b' ? KeyCode.Backspace : c == '\n' ? KeyCode.Return : KeyCode.None;
			guiEvents.Add(new Event { type = EventType.KeyDown, keyCode = k, character = c, mousePosition = GuiMouse });
		}
	}

	public static void MoveMouse(float x, float y)
	{
		MousePosition = new Vector3(x, ScreenHeight - y, 0f);
	}

	public static void MouseButton(int button, bool pressed)
	{
		mouseHeld[button] = pressed;
		(pressed ? mouseDown : mouseUp)[button] = true;
		guiEvents.Add(new Event { type = pressed ? EventType.MouseDown : EventType.MouseUp, mousePosition = GuiMouse });
	}

	/// <summary>Press and release at x, y; the button counts as held through this one frame.</summary>
	public static void Click(float x, float y)
	{
		MoveMouse(x, y);
		MouseButton(0, true);
		MouseButton(0, false);
		mouseHeld[0] = tapped = true;
	}

	public static void SetAxis(string name, float value)
	{
		axes[name] = value;
	}
}

public sealed class GuiEntry
{
	public string Kind;
	public Rect Rect;
	public string Text;
	public bool Enabled;

	public override string ToString()
	{
		return Kind + " " + Rect + " \"" + Text + "\"" + (Enabled ? "" : " disabled");
	}
}

public static class Time
{
	public static float time { get; internal set; }
	public static float deltaTime { get; internal set; }
	public static float timeScale { get; set; } = 1f;
	public static int frameCount { get; internal set; }

	public static float realtimeSinceStartup
	{
		get { return (float)Engine.clock.Elapsed.TotalSeconds; }
	}
}

public enum TouchPhase
{
	Began,
	Ended,
	Canceled
}

public struct Touch
{
	public int fingerId { get; }
	public Vector2 position { get; }
	public TouchPhase phase { get; }
}

public enum KeyCode
{
	None = 0,
	Backspace = 8,
	Return = 13,
	Escape = 27,
	Space = 32,
	R = 114
}

public static class Input
{
	public static bool GetKey(KeyCode key) { return Engine.held.Contains(key); }
	public static bool GetKeyDown(KeyCode key) { return Engine.down.Contains(key); }
	public static bool GetKeyUp(KeyCode key) { return Engine.up.Contains(key); }
	public static bool GetMouseButton(int button) { return Engine.mouseHeld[button]; }
	public static bool GetMouseButtonDown(int button) { return Engine.mouseDown[button]; }
	public static bool GetMouseButtonUp(int button) { return Engine.mouseUp[button]; }

	public static float GetAxis(string name)
	{
		return Engine.axes.TryGetValue(name, out float v) ? v : 0f;
	}

	public static Vector3 mousePosition { get { return Engine.MousePosition; } }
	public static Vector3 acceleration { get { return Vector3.zero; } }
	/// <summary>
	/// This is always 0, and GetTouch always throws, so touch input never arrives, unlike Unity on
	/// a touch device.
	/// </summary>
	public static int touchCount { get { return 0; } }

	public static bool anyKey
	{
		get { return Engine.held.Count > 0 || Array.IndexOf(Engine.mouseHeld, true) >= 0; }
	}

	public static Touch GetTouch(int index)
	{
		throw new ArgumentOutOfRangeException(nameof(index));
	}
}

public static class Screen
{
	public static int width { get { return Engine.ScreenWidth; } }
	public static int height { get { return Engine.ScreenHeight; } }
}

public enum RuntimePlatform
{
	WindowsEditor = 7,
	IPhonePlayer = 8,
	Android = 11
}

public static class Application
{
	public static bool isEditor { get { return Engine.IsEditor; } }
	/// <summary>
	/// This is always false, unlike Unity, where it is true while a level loads.
	/// </summary>
	public static bool isLoadingLevel { get { return false; } }
	public static RuntimePlatform platform { get { return Engine.Platform; } }

	public static string persistentDataPath
	{
		get
		{
			Directory.CreateDirectory(Engine.PersistentDataPath);
			return Engine.PersistentDataPath;
		}
	}

	public static void OpenURL(string url)
	{
		// This only records the URL for the host, while Unity opens it.
		Engine.OpenedUrls.Add(url);
	}

	public static void LoadLevelAdditive(string name)
	{
		// This does nothing unless the host set SceneLoader, unlike Unity, which loads the scene
		// itself.
		Engine.SceneLoader?.Invoke(name);
	}
}

public static class SystemInfo
{
	public static string deviceModel { get; } = "PC";
	public static string processorType { get; } = Environment.ProcessorCount + " x " + System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture;
	public static string deviceUniqueIdentifier { get; } = Environment.MachineName;
}

public static class Random
{
	private static System.Random rng = new System.Random();

	public static int seed
	{
		set { rng = new System.Random(value); }
	}

	public static float value
	{
		// NextDouble never yields 1, while Unity's value can be exactly 1.
		get { return (float)rng.NextDouble(); }
	}
}
}
