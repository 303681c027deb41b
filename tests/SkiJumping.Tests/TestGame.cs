using System;
using System.IO;
using System.Linq;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Race.Base;
using Servers;
using UnityEngine;
using Xunit;
using SkiJumperState = SkiJumping.SkiJumperController.SkiJumperState;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SkiJumping.Tests
{
/// <summary>
/// Starts the game as the Player does (root object with FacebookStartup, the Player's scene placeholders, game
/// server stand-in on loopback, a fresh data folder), runs frames and sends input; drives the menus and jumps
/// as a player does.
/// </summary>
public sealed class TestGame : IDisposable
{
	public readonly GameServer Server;
	public readonly string DataPath;
	public readonly FacebookStartup Root;

	/// <summary>Called after each frame of <see cref="Step"/> (tests watch the race with it).</summary>
	public Action Watch;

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

	/// <summary>A started game with the licence accepted.</summary>
	public static TestGame Started(string dataPath = null, GameServer server = null)
	{
		TestGame game = new TestGame(dataPath, server);
		if (game.Shows("OK"))
		{
			game.Click("OK");
		}
		return game;
	}

	public static XmlGameUserConfig Config
	{
		get { return (XmlGameUserConfig)State.GetState<c.UserConfigState>().GetConfig(); }
	}

	public static JumpRaceState RaceMode
	{
		get { return State.GetState<JumpRaceState>(); }
	}

	public static SkiJumpPhysics Jumper
	{
		get { return (SkiJumpPhysics)RaceMode.GetActiveJumper(); }
	}

	/// <summary>No server request, connection check or message is open.</summary>
	public static bool Idle()
	{
		return !State.GetState<C.CommandDialog>().enabled && !State.GetState<c.ConnectionCheckState>().enabled && !State.GetState<C.MessageDialog>().enabled;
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

	/// <summary>Clicks the centre of a control.</summary>
	public void Click(Control control)
	{
		Rect r = control.GetRect();
		Click(r.x + r.width / 2, r.y + r.height / 2);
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

	/// <summary>Empties the input, clicks it and types the text.</summary>
	public void Type(TextInput input, string text)
	{
		input.SetText(string.Empty);
		Rect r = input.GetRect();
		Click(r.x + 5, r.y + 5);
		Type(text);
	}

	/// <summary>Play, accept the rules, Next: the track selection once its requests are done.</summary>
	public TrackSelectMenu Tracks()
	{
		Click("Play");
		Click("I accept the competition rules");
		Click("Next");
		Until(Idle, 5000);
		return State.GetState<TrackSelectMenu>();
	}

	/// <summary>
	/// Enters the race mode as the track selection does, with a race of the given type on NormalHill in weather 3
	/// and the tutorial done (setup may change that), and waits for its start menu (or, with the tutorial, its HUD).
	/// </summary>
	public void EnterRace(RaceType type, Action<XmlGameUserConfig> setup = null)
	{
		XmlGameUserConfig config = Config;
		config.TrackName = "NormalHill";
		config.Weather = 3;
		config.RaceType = (int)type;
		config.TournamentId = type == RaceType.TOURNAMENT ? 12 : -1;
		config.FirstTimePlaying = false;
		setup?.Invoke(config);
		State.GetState<ModeMenu>().EnterRaceMode();
		Until(() => State.GetState<SkiJumpScreen>().IsVisible() || State.GetState<RaceStartMenuState>().IsVisible() && Shows("Start"));
	}

	/// <summary>Race frames; a pause of the race mode other than the pause panel (a tutorial message) is clicked away.</summary>
	public void Step(int frames = 1)
	{
		for (int i = 0; i < frames; i++)
		{
			Frames();
			Watch?.Invoke();
			if (RaceMode.IsGamePaused() && !State.GetState<RacePausedState>().IsVisible())
			{
				Click(512f, 300f);
			}
		}
	}

	/// <summary>Race frames until the condition holds, bounded as <see cref="Until"/>.</summary>
	public void StepUntil(Func<bool> condition, int frames = 1200)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 0; (i < frames || clock.ElapsedMilliseconds < 10000) && !condition(); i++)
		{
			Step();
		}
		Assert.True(condition(), "condition not reached");
	}

	/// <summary>One jump as a player makes it: <see cref="TakeOff"/>, then <see cref="Fly"/>.</summary>
	public void Jump(float hold = 0.7f, float landAt = -1f)
	{
		TakeOff(hold);
		Fly(landAt);
	}

	/// <summary>Space in the wind phase, then hold Space from three quarters of the ramp for the given seconds; returns in flight.</summary>
	public void TakeOff(float hold = 0.7f)
	{
		StepUntil(() => Jumper.CurrentState == SkiJumperState.WIND && !RaceMode.IsGamePaused());
		Step(20);
		Key(KeyCode.Space);
		StepUntil(() => Jumper.CurrentState == SkiJumperState.RUNNING && Jumper.IsReplayMode() > 0.75f && !RaceMode.IsGamePaused());
		Engine.KeyDown(KeyCode.Space);
		Step((int)(hold * 60f));
		Engine.KeyUp(KeyCode.Space);
		StepUntil(() => Jumper.CurrentState >= SkiJumperState.FLYING);
	}

	/// <summary>
	/// Steers toward the reference angles with the mouse and presses Space at the given height above the snow,
	/// or (negative) the given multiple of 0.45 s before touch-down (0: never).
	/// </summary>
	public void Fly(float landAt = -1f)
	{
		bool pressed = false;
		float[] heights = new float[1500];
		for (int i = 0; i < 1500 && Jumper.CurrentState == SkiJumperState.FLYING; i++)
		{
			Engine.SetAxis("Mouse Y", -Jumper.GetRunOffset() * 2f);
			float height = heights[i] = Jumper.GetJumpLanded();
			if (!pressed && i > 60 && !RaceMode.IsGamePaused() && (landAt > 0f ? height < landAt : height < (heights[i - 10] - height) * 2.7f * -landAt))
			{
				pressed = true;
				Engine.KeyDown(KeyCode.Space);
			}
			Step();
		}
		Engine.KeyUp(KeyCode.Space);
		Step();
	}

	public void Dispose()
	{
		Engine.Reset();
		Server.Dispose();
	}
}
}
