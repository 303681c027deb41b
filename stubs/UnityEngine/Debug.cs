// Stand-in for the Unity 4 engine (not the engine): the log, written to stderr.
using System;

namespace UnityEngine
{
public static class Debug
{
	public static void Log(object message, Object context = null)
	{
		Console.Error.WriteLine(message);
	}

	public static void LogWarning(object message, Object context = null)
	{
		Console.Error.WriteLine("warning: " + message);
	}

	public static void LogError(object message, Object context = null)
	{
		Console.Error.WriteLine("error: " + message);
	}
}
}
