using System;
using System.Globalization;
using UnityEngine;

namespace Player
{
/// <summary>
/// Does Unity's part for the game: creates the root object, runs frames and feeds the input read from
/// stdin, one command a line:
///   click X Y | keydown KEY | keyup KEY | key KEY | axis NAME VALUE | mouse X Y | type TEXT | wait N | print | quit
/// X and Y are GUI pixels from the top left; KEY is a UnityEngine.KeyCode name. Each command but wait runs
/// one frame; print shows what the GUI drew in the last frame.
/// </summary>
public static class Program
{
	const float FrameTime = 1f / 60f;

	public static int Main(string[] args)
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		new GameObject("Game", typeof(SkiJumping.FacebookStartup));
		Engine.Frame(FrameTime);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] word = line.Trim().Split(' ', 2);
			string rest = word.Length > 1 ? word[1] : "";
			string[] arg = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (word[0])
			{
				case "":
					continue;
				case "quit":
					return 0;
				case "print":
					Console.WriteLine("-- frame " + Time.frameCount);
					foreach (GuiEntry entry in Engine.Drawn)
					{
						Console.WriteLine(entry);
					}
					continue;
				case "wait":
					for (int i = int.Parse(arg[0]); i > 0; i--)
					{
						Engine.Frame(FrameTime);
					}
					continue;
				case "click":
					Engine.Click(float.Parse(arg[0]), float.Parse(arg[1]));
					break;
				case "mouse":
					Engine.MoveMouse(float.Parse(arg[0]), float.Parse(arg[1]));
					break;
				case "keydown":
					Engine.KeyDown(Enum.Parse<KeyCode>(arg[0]));
					break;
				case "keyup":
					Engine.KeyUp(Enum.Parse<KeyCode>(arg[0]));
					break;
				case "key":
					Engine.KeyDown(Enum.Parse<KeyCode>(arg[0]));
					Engine.Frame(FrameTime);
					Engine.KeyUp(Enum.Parse<KeyCode>(arg[0]));
					break;
				case "axis":
					Engine.SetAxis(arg[0], float.Parse(arg[1]));
					break;
				case "type":
					Engine.TypeText(rest);
					break;
				default:
					Console.WriteLine("unknown command: " + line);
					continue;
			}
			Engine.Frame(FrameTime);
		}
		return 0;
	}
}
}
