/*
 * Passes messages to Unity's console and drops categorised ones that the application settings
 * switch off. The settings are fetched through ConfigApp on every use, so developer switches and
 * log categories follow the current configuration without caching. Beside logging it offers a few
 * small helpers: re-activation of scene roots by name, HSV-to-RGB conversion, an MD5 password
 * hash, device id, platform class and a real-time clock. The only shared state is the roots table
 * used by SetRootActive.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace B
{
/// <summary>Logging, developer switches (from XmlProjectSectionApplication), clock, platform and small helpers.</summary>
public static class DebugLog
{
	/// <summary>
	/// Remembers each root found by name, because GameObject.Find returns only active objects and
	/// could not find a root again once it has been deactivated.
	/// </summary>
	private static readonly Dictionary<string, GameObject> roots = new Dictionary<string, GameObject>();

	/// <summary>
	/// Fetched anew on every access and may be null; then FE, ForceDiga and CheatsEnabled all read
	/// false and every log category counts as enabled.
	/// </summary>
	private static XmlProjectSectionApplication Settings
	{
		get { return ConfigApp.Get<XmlProjectSectionApplication>(); }
	}

	/// <summary>Developer mode.</summary>
	public static bool FE
	{
		get { return Settings != null && Settings.GsDeveloperMode; }
	}

	/// <summary>Forces the DiGA store in developer mode.</summary>
	public static bool ForceDiga
	{
		get { return Settings != null && Settings.GsDeveloperForceDiga; }
	}

	/// <summary>
	/// Cheats follow developer mode exactly.
	/// </summary>
	public static bool CheatsEnabled
	{
		get { return FE; }
	}

	/// <summary>
	/// A category counts as on unless the array explicitly says false: missing settings, a missing
	/// array or an index past its end all enable it. For example, with a three-entry array, GA
	/// (index 4) is logged.
	/// </summary>
	private static bool IsCategoryEnabled(LogCat cat)
	{
		bool[] cats = Settings != null ? Settings.GsLogCategories : null;
		return cats == null || (int)cat >= cats.Length || cats[(int)cat];
	}

	public static void Log(string message, Object context = null)
	{
		Debug.Log(message, context);
	}

	public static void Log(LogCat cat, string message, Object context = null)
	{
		if (IsCategoryEnabled(cat))
		{
			// Prefixes the category name, as in "PHYSICS: message".
			Debug.Log(cat + ": " + message, context);
		}
	}

	public static void LogWarning(string message, Object context)
	{
		Debug.LogWarning(message, context);
	}

	public static void LogError(string message, Object context = null)
	{
		Debug.LogError(message, context);
	}

	public static void LogWarning(LogCat cat, string message, Object context = null)
	{
		if (IsCategoryEnabled(cat))
		{
			Debug.LogWarning(cat + ": " + message, context);
		}
	}

	public static void LogError(string message, Exception error, Object context)
	{
		// The exception is appended through its ToString, which carries its type, message and
		// stack trace.
		Debug.LogError(message + ": " + error, context);
	}

	/// <summary>
	/// Only logs an error; it neither throws nor stops execution.
	/// </summary>
	public static void Assert(bool condition, string message = "assertion failed")
	{
		if (!condition)
		{
			Debug.LogError(message);
		}
	}

	/// <summary>Activates or deactivates a scene root by name (also one deactivated here before).</summary>
	public static void SetRootActive(string name, bool active)
	{
		GameObject root = GameObject.Find(name);
		// When Find misses, the remembered object is used. A remembered object that Unity has
		// since destroyed compares equal to null, so its entry is removed instead.
		if (root == null && roots.TryGetValue(name, out root) && root == null)
		{
			roots.Remove(name);
		}
		if (root != null)
		{
			root.SetActive(active);
			// Stored after every successful change, whether it activated or deactivated the root.
			roots[name] = root;
		}
	}

	/// <summary>HSV (hue in degrees) to RGB.</summary>
	public static Color ColorFromHsv(float hue, float saturation, float value)
	{
		// Brings any hue, negative ones included, into [0, 360) and then splits it into six
		// 60-degree sectors. For example, hue -30 gives 330, so h = 5.5, i = 5 and f = 0.5.
		float h = (hue % 360f + 360f) % 360f / 60f;
		int i = (int)h;
		// Worked example: hue 90, saturation 1, value 1 gives h = 1.5, f = 0.5, p = 0 and q = 0.5,
		// so case 1 returns (0.5, 1, 0).
		float f = h - i, p = value * (1f - saturation), q = value * (1f - saturation * f), t = value * (1f - saturation * (1f - f));
		switch (i)
		{
			case 0: return new Color(value, t, p);
			case 1: return new Color(q, value, p);
			case 2: return new Color(p, value, t);
			case 3: return new Color(p, q, value);
			case 4: return new Color(t, p, value);
			// Handles sector 5.
			default: return new Color(value, p, q);
		}
	}

	/// <summary>Platform name.</summary>
	public static object GetRuntimePlatform()
	{
		// Returns the RuntimePlatform enum value boxed as an object.
		return Application.platform;
	}

	/// <summary>Password hash sent to the servers (MD5, lower-case hex).</summary>
	public static string HashPassword(string password)
	{
		StringBuilder sb = new StringBuilder();
		// A null password is hashed as an empty string. The UTF-8 bytes are hashed and each hash
		// byte becomes two lower-case hex digits, giving 32 characters.
		foreach (byte b in MD5.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty)))
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>Device id.</summary>
	public static string GetDeviceId()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	/// <summary>Debug fast-forward switch: off.</summary>
	public static bool IsFastForwardEnabled()
	{
		// Always off.
		return false;
	}

	public static MagicPlatform GetPlatform()
	{
		RuntimePlatform p = Application.platform;
		// Only Android and iPhone count as mobile; every other platform is reported as STANDALONE,
		// and this method never returns WEBPLAYER.
		return p == RuntimePlatform.Android || p == RuntimePlatform.IPhonePlayer ? MagicPlatform.MOBILE : MagicPlatform.STANDALONE;
	}

	/// <summary>Seconds since start-up.</summary>
	public static float GetTime()
	{
		// Real time since start-up, unaffected by Time.timeScale.
		return Time.realtimeSinceStartup;
	}
}
}
