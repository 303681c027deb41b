/*
 * Checks the state framework the game is built on: which singleton State.GetState returns, how
 * child states open, close, notify their parent and swap places, how a layout binds controls to
 * public fields, how the Localizer falls back, and how the user config survives a restart or a
 * broken file. The Probe states append every open, close and child notice to one shared log, so
 * the tests can assert the exact order of these calls.
 */
using System.Collections.Generic;
using System.IO;
using B;
using c;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Xunit;

namespace SkiJumping.Tests
{
/// <summary>States that write their life cycle to one log.</summary>
public class ProbeState : State
{
	/// <summary>
	/// Shared by every probe type. OpenParent clears it, so each test sees only its own steps.
	/// </summary>
	public static readonly List<string> Log = new List<string>();

	public bool Reopen;

	public override void OnEnable2()
	{
		base.OnEnable2();
		Log.Add(GetType().Name + " open");
	}

	public override void OnDisable2()
	{
		Log.Add(GetType().Name + " close");
		base.OnDisable2();
	}

	public override void OnChildClosed(ControlNode child)
	{
		// Notes whether the closed child still has a parent at the moment its parent is told.
		Log.Add(GetType().Name + " told " + child.GetType().Name + (child.GetParent() == null ? " detached" : " attached"));
		if (Reopen)
		{
			// With Reopen set, the child is added back before the base handling runs, so the close
			// ends with the child open again.
			AddChild((State)child);
		}
		base.OnChildClosed(child);
	}
}

public class ProbeParent : ProbeState
{
}

public class ProbeChild : ProbeState
{
}

public class ProbeGrandchild : ProbeState
{
}

public class ProbeSwap : ProbeState
{
}

public class ProbeLayoutBase : State
{
	public Button ButtonOk;
}

public class ProbeLayout : ProbeLayoutBase
{
	public Text TextLicense;

	/// <summary>
	/// The layout has no control with this id, so binding must leave the field null.
	/// </summary>
	public Button ButtonMissing;
}

public class FrameworkTests
{
	private static ProbeParent OpenParent()
	{
		ProbeParent parent = State.GetState<ProbeParent>();
		State.GetState<GameBaseState>().AddChild(parent);
		// Clearing after attaching keeps the parent's own "open" entry out of the log.
		ProbeState.Log.Clear();
		return parent;
	}

	[Fact]
	public void GetStateReturnsTheMostDerivedSingleton()
	{
		using TestGame game = new TestGame();
		// GetState of a base type returns the singleton of its most derived type; ModeMenu and
		// ModeGameMenu give the same object.
		Assert.Same(State.GetState<ModeGameMenu>(), State.GetState<ModeMenu>());
		Assert.IsType<RankingMenu>(State.GetState<MainMenuState>());
		Assert.IsType<FacebookLoginState>(State.GetState<c.ProfileState>());
		Assert.IsType<JumpRaceState>(State.GetState<RaceModeState>());
		Assert.Same(game.Root, State.GetState<GameBaseState>());
		Assert.IsType<LicenseState>(State.GetState<LicenseState>());
		Assert.False(State.GetState<RaceModeState>().IsGamePaused());
	}

	[Fact]
	public void ClosingAChildClosesItsChildrenFirstThenTellsOnlyItsParent()
	{
		using TestGame game = new TestGame();
		ProbeParent parent = OpenParent();
		parent.AddChild<ProbeChild>();
		ProbeChild child = State.GetState<ProbeChild>();
		child.AddChild<ProbeGrandchild>();
		Assert.Equal(new[] { "ProbeChild open", "ProbeGrandchild open" }, ProbeState.Log);

		ProbeState.Log.Clear();
		parent.CloseChild(child);
		// The grandchild closes first, then the child, and only then is the parent told, by which
		// time the child is detached. The child is never told about its own grandchild.
		Assert.Equal(new[] { "ProbeGrandchild close", "ProbeChild close", "ProbeParent told ProbeChild detached" }, ProbeState.Log);
		Assert.False(child.IsVisible());
		Assert.False(State.GetState<ProbeGrandchild>().IsVisible());
		Assert.Empty(parent.Children);

		parent.AddChild(child);
		parent.Reopen = true;
		child.Close();
		// Reopen brought the child back under the same parent without adding a second entry.
		Assert.True(child.IsVisible());
		Assert.Same(parent, child.GetParent());
		Assert.Single(parent.Children);
	}

	[Fact]
	public void ChangeStateReplacesInTheSameSlotWithoutTellingTheParent()
	{
		using TestGame game = new TestGame();
		ProbeParent parent = OpenParent();
		parent.AddChild<ProbeGrandchild>();
		parent.AddChild<ProbeChild>();
		ProbeChild child = State.GetState<ProbeChild>();
		ProbeState.Log.Clear();

		child.ChangeState<ProbeSwap>();
		ProbeSwap swap = State.GetState<ProbeSwap>();
		// The log has no "told" entry, so the parent was not notified of the swap.
		Assert.Equal(new[] { "ProbeChild close", "ProbeSwap open" }, ProbeState.Log);
		// The swap takes the child's slot 1, and the grandchild stays in slot 0.
		Assert.Same(swap, parent.GetChild(1));
		Assert.Same(parent, swap.GetParent());
		Assert.Same(child, swap.PreviousState);
		Assert.False(child.IsVisible());

		// Swapping back restores slot 1 and sets PreviousState the other way round, with the child
		// count unchanged at 2.
		swap.ChangeState(swap.PreviousState);
		Assert.Same(child, parent.GetChild(1));
		Assert.Same(swap, child.PreviousState);
		Assert.Equal(2, parent.Children.Count);
	}

	[Fact]
	public void ALayoutBindsPublicControlFieldsByIdInheritedOnesToo()
	{
		using TestGame game = new TestGame();
		ProbeLayout state = State.GetState<ProbeLayout>();
		Control root = GuiReader.Read("StateGameMenuLicense");
		state.ApplyLayout(root);
		Assert.Same(root, state.FindControl());
		// ButtonOk is declared on the base class and is bound all the same.
		Assert.Same(root.GetControlById<Button>("ButtonOk"), state.ButtonOk);
		Assert.NotNull(state.ButtonOk);
		Assert.Equal("StateGameMenuLicense.TextLicense", state.TextLicense.GetKey());
		Assert.Equal(Localizer.Get("StateGameMenuLicense.TextLicense"), state.TextLicense.GetText());
		Assert.Null(state.ButtonMissing);
	}

	[Fact]
	public void LocalizerFallsBackToTheGivenTextThenToEnglish()
	{
		using TestGame game = new TestGame();
		Assert.Equal("OK", Localizer.Get("StateGameMenuLicense.ButtonOk"));
		// An unknown key returns the key itself, or the given default when one is passed, even an
		// empty one.
		Assert.Equal("No.Such.Key", Localizer.Get("No.Such.Key"));
		Assert.Equal(string.Empty, Localizer.Get("No.Such.Key", string.Empty));
		// An unknown language code still yields the English text.
		State.GetState<UserConfigState>().GetConfig().Language = "xx";
		State.GetState<GameBaseState>().ApplyLanguage();
		Assert.Equal("OK", Localizer.Get("StateGameMenuLicense.ButtonOk"));
	}

	[Fact]
	public void UserConfigRoundTripsAndAnUnreadableFileGivesTheDefaults()
	{
		string data;
		using (TestGame game = new TestGame())
		{
			XmlGameUserConfig config = TestGame.Config;
			Assert.True(config.FirstTimePlaying);
			Assert.Equal(string.Empty, config.BrireRoCode);
			Assert.Empty(config.TrainingGhosts);
			Assert.Empty(config.SoundVolumes);
			config.TrackName = "LargeHill";
			config.FirstTimePlaying = false;
			config.TrainingGhosts.Add(new XmlGameUserConfig.GhostDataPair { Track = "LargeHill", Data = "d" });
			config.SoundVolumes.Add(new SoundGroupPair { Id = "MUSIC", Value = 0.5f });
			State.GetState<UserConfigState>().Save();
			data = game.DataPath;
		}
		using (TestGame game = new TestGame(data))
		{
			XmlGameUserConfig config = TestGame.Config;
			Assert.Equal("LargeHill", config.TrackName);
			Assert.False(config.FirstTimePlaying);
			Assert.Equal("d", Assert.Single(config.TrainingGhosts).Data);
			Assert.Equal(0.5f, Assert.Single(config.SoundVolumes).Value);
		}
		// Overwrites the first file in the data folder, which the test takes to be the saved
		// config, with truncated XML.
		File.WriteAllText(Directory.GetFiles(data)[0], "<XmlGameUserConfig><TrackName>");
		using (TestGame game = new TestGame(data))
		{
			XmlGameUserConfig config = TestGame.Config;
			Assert.Null(config.TrackName);
			Assert.True(config.FirstTimePlaying);
			// With the defaults back, the license screen shows as it does on a first start.
			Assert.True(State.GetState<LicenseState>().IsVisible());
		}
	}
}
}
