/*
 * Checks the first screens of a fresh game: the startup page under the mode menu, with a modal
 * licence on top. The licence can be accepted by click or by Return. Acceptance is saved to the
 * data folder, so a second game on that folder skips the licence. Clicks that hit no active button
 * change nothing.
 */
using System.IO;
using System.Linq;
using B;
using UnityEngine;
using Xunit;

namespace SkiJumping.Tests
{
public class StartTests
{
	private static string LicenceText
	{
		get { return Localizer.Get("StateGameMenuLicense.TextLicense"); }
	}

	private static string[] Drawn()
	{
		// Snapshot of every drawn element as text, compared before and after clicks to show that
		// nothing changed.
		return Engine.Drawn.Select(e => e.ToString()).ToArray();
	}

	[Fact]
	public void StartShowsTheCustomizePageWithTheLicenceOnTop()
	{
		using TestGame game = new TestGame();
		StartupState page = State.GetState<StartupState>();
		LicenseState licence = State.GetState<LicenseState>();
		Assert.True(page.IsVisible());
		Assert.Same(State.GetState<ModeMenu>(), page.GetParent());
		Assert.True(licence.IsVisible());
		Assert.Same(page, licence.GetParent());
		Assert.True(licence.IsModal);
		Assert.True(game.Shows(LicenceText));
		Assert.True(game.Shows("OK"));
		Assert.True(game.Shows("Play"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void OkClosesTheLicenceSavesItAndASecondStartShowsNone()
	{
		string data;
		using (TestGame game = new TestGame())
		{
			// OK hides the licence and writes the only file in the data folder with
			// AcceptedLicense true; the second game reuses that folder.
			game.Click("OK");
			Assert.False(State.GetState<LicenseState>().IsVisible());
			Assert.True(State.GetState<StartupState>().IsVisible());
			Assert.False(game.Shows(LicenceText));
			Assert.True(TestGame.Config.AcceptedLicense);
			Assert.Contains("<AcceptedLicense>true</AcceptedLicense>", File.ReadAllText(Directory.GetFiles(game.DataPath).Single()));
			data = game.DataPath;
		}
		using (TestGame second = new TestGame(data))
		{
			Assert.True(State.GetState<StartupState>().IsVisible());
			Assert.False(State.GetState<LicenseState>().IsVisible());
			Assert.False(second.Shows(LicenceText));
			Assert.True(second.Shows("Play"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void ReturnPressesTheLicenceOk()
	{
		using TestGame game = new TestGame();
		game.Key(KeyCode.Return);
		Assert.False(State.GetState<LicenseState>().IsVisible());
		Assert.True(TestGame.Config.AcceptedLicense);
	}

	[Fact]
	public void ClicksThatHitNoActiveButtonDoNothing()
	{
		using TestGame game = new TestGame();
		string[] before = Drawn();
		// A click on empty space changes nothing. Play is then ignored as well, no file is written
		// yet, and the startup page stays the mode menu's first child.
		game.Click(40f, 700f);
		Assert.Equal(before, Drawn());
		// the menu bar lies below the modal licence: its buttons ignore clicks
		game.Click("Play");
		Assert.Equal(before, Drawn());
		Assert.True(State.GetState<LicenseState>().IsVisible());
		Assert.Same(State.GetState<StartupState>(), State.GetState<ModeMenu>().GetChild(0));
		Assert.Empty(Directory.GetFiles(game.DataPath));

		// After OK, clicks on empty spots still change nothing and log no errors.
		game.Click("OK");
		before = Drawn();
		game.Click(40f, 700f);
		game.Click(900f, 400f);
		Assert.Equal(before, Drawn());
		Assert.Same(State.GetState<StartupState>(), State.GetState<ModeMenu>().GetChild(0));
		Assert.Empty(Engine.Errors);
	}
}
}
