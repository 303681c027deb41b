using System;
using System.IO;
using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SkiJumping.Tests
{
/// <summary>
/// Starts the game as the Player does (root object with FacebookStartup, the Player's scene placeholders, game
/// server stand-in on loopback, a fresh data folder), runs frames and sends input.
/// </summary>
public sealed class TestGame : IDisposable
{
	public readonly GameServer Server;
	public readonly string DataPath;
	public readonly FacebookStartup Root;

	public TestGame(string dataPath = null, GameServer server = null)
	{
		Engine.Reset();
		DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "SkiJumpingTest", Guid.NewGuid().ToString("N"));
		Engine.PersistentDataPath = DataPath;
		Server = server ?? new GameServer();
		XmlAppSectionEditions editions = ConfigApp.Get<XmlAppSectionEditions>();
		editions.GameServer = Server.Url;
		editions.AdServer = Server.Url;
		global::Player.Scenes.Install();
		Root = new GameObject("Game", typeof(FacebookStartup)).GetComponent<FacebookStartup>();
		Frames(2);
	}

	public void Frames(int count = 1)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.Frame(1f / 60f);
		}
	}

	/// <summary>
	/// Runs frames until the condition holds; fails once both the given number of frames and ten seconds
	/// of real time (server replies arrive between frames) have passed.
	/// </summary>
	public void Until(Func<bool> condition, int frames = 600)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 0; (i < frames || clock.ElapsedMilliseconds < 10000) && !condition(); i++)
		{
			Frames();
			if (!condition())
			{
				System.Threading.Thread.Sleep(1);
			}
		}
		Assert.True(condition(), "condition not reached after " + frames + " frames");
	}

	public bool Shows(string text)
	{
		return Engine.Drawn.Any(e => e.Text == text);
	}

	/// <summary>Clicks the centre of what the GUI drew with this text (a button's label) in the last frame.</summary>
	public void Click(string text)
	{
		GuiEntry entry = Engine.Drawn.LastOrDefault(e => e.Text == text);
		Assert.True(entry != null, "nothing drawn with text " + text);
		Click(entry.Rect.x + entry.Rect.width / 2, entry.Rect.y + entry.Rect.height / 2);
	}

	public void Click(float x, float y)
	{
		Engine.Click(x, y);
		Frames(2);
	}

	public void Key(KeyCode key)
	{
		Engine.KeyDown(key);
		Frames();
		Engine.KeyUp(key);
		Frames();
	}

	public void Type(string text)
	{
		Engine.TypeText(text);
		Frames();
	}

	public void Dispose()
	{
		Engine.Reset();
		Server.Dispose();
	}
}
}
