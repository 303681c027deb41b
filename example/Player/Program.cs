using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Player
{
/// <summary>
/// Does Unity's part for the game: creates the root object, runs frames and feeds the input read from
/// stdin, one command a line:
///   click X Y | keydown KEY | keyup KEY | key KEY | axis NAME VALUE | mouse X Y | type TEXT | focus 0|1 | send OBJECT METHOD TEXT | wait N | print | quit
/// X and Y are GUI pixels from the top left; KEY is a UnityEngine.KeyCode name; the axis NAME is all words
/// before the value; send delivers a plug-in's message to the named object as UnitySendMessage does. wait runs N frames at 60 a
/// second of real time (server replies arrive meanwhile); every other command runs
/// one frame; print shows what the GUI drew in the last frame. The user data (settings, accepted licence)
/// lives in the folder given by SKIJUMPING_DATA, else ./PlayerData; the server stand-ins listen on the
/// loopback ports of the shipped config. Started with -device, the game runs as on a device rather than in
/// the editor: the Facebook plug-in's calls return at once and its replies are given with send.
/// </summary>
public static class Program
{
	const float FrameTime = 1f / 60f;

	public static int Main(string[] args)
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Engine.IsEditor = Array.IndexOf(args, "-device") < 0;
		Engine.PersistentDataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("SKIJUMPING_DATA") ?? "PlayerData");
		XmlAppSectionEditions config = ConfigApp.Get<XmlAppSectionEditions>();
		// A second Player (such as one started with -validate) uses the stand-ins of the one already running.
		using Servers.GameServer gameServer = PortFree(new Uri(config.GameServer).Port) ? new Servers.GameServer(new Uri(config.GameServer).Port) : null;
		using Servers.ChatServer chatServer = gameServer == null ? null : new Servers.ChatServer(gameServer, int.Parse(config.ChatServer.Substring(config.ChatServer.LastIndexOf(':') + 1)));
		Scenes.Install();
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
						System.Threading.Thread.Sleep((int)(FrameTime * 1000));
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
					Engine.SetAxis(rest.Substring(0, rest.LastIndexOf(' ')), float.Parse(arg[arg.Length - 1]));
					break;
				case "focus":
					// As Unity on a device: focus lost, then paused; on return, resumed, then focus gained.
					if (arg[0] == "1")
					{
						Engine.Broadcast("OnApplicationPause", false);
					}
					Engine.Broadcast("OnApplicationFocus", arg[0] == "1");
					if (arg[0] == "0")
					{
						Engine.Broadcast("OnApplicationPause", true);
					}
					break;
				case "send":
					string[] message = rest.Split(' ', 3);
					GameObject.Find(message[0])?.SendMessage(message[1], message.Length > 2 ? message[2] : "");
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

	private static bool PortFree(int port)
	{
		try
		{
			System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port);
			probe.Start();
			probe.Stop();
			return true;
		}
		catch (System.Net.Sockets.SocketException)
		{
			return false;
		}
	}
}
}
