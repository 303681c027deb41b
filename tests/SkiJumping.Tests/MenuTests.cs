/*
 * Walks the menus of the default edition through TestGame against its GameServer: the menu bar,
 * customisation, rule acceptance, track selection by calendar, code redemption, track activation
 * messages, options, help pages, ranks, login and the command dialog. Tests reach screens by
 * clicking labels and wait with game.Until up to Wait. Server state such as results, calendar
 * start times or a disposed server is changed directly between clicks. LogIn and Register fill the
 * login screen and wait for its requests, and ShowTrack steps the track selection to a named
 * track.
 */
using System;
using System.Linq;
using C;
using Servers;
using UnityEngine;
using Xunit;

namespace SkiJumping.Tests
{
public class MenuTests
{
	/// <summary>
	/// The limit passed to game.Until throughout these tests.
	/// </summary>
	private const int Wait = 5000;

	private static void ShowTrack(TestGame game, string name)
	{
		// Compares against the localised name and clicks ">" until it matches, so the track must
		// lie ahead of the current one.
		while (State.GetState<TrackSelectMenu>().LabelTrackName.GetText() != B.Localizer.Get(name))
		{
			game.Click(">");
		}
	}

	/// <summary>Fills the open login screen and presses Register or Log in; waits until the dialogs are done.</summary>
	private static void LogIn(TestGame game, string nickname, string password, string button)
	{
		game.Frames(2);
		global::c.ProfileState screen = State.GetState<global::c.ProfileState>();
		game.Type(screen.TextInputNickname, nickname);
		game.Type(screen.TextInputPassword, password);
		game.Click(button);
		// Ends when the login screen closes, or when CommandDialog shows its OK button, which is
		// how a failed request such as a wrong password appears.
		game.Until(() => !screen.enabled || (State.GetState<CommandDialog>().enabled && State.GetState<CommandDialog>().ButtonOk.Visible), Wait);
	}

	private static void Register(TestGame game, string nickname)
	{
		// Opens the login screen directly under ModeMenu, so no menu clicks are needed.
		State.GetState<ModeMenu>().AddChild<global::c.ProfileState>();
		LogIn(game, nickname, "pw", "Register");
		game.Until(TestGame.Idle, Wait);
	}

	[Fact]
	public void MenuBarSwitchesPagesAndUploadsTheAppearanceFirst()
	{
		using (TestGame game = TestGame.Started())
		{
			Register(game, "anna");
			Assert.True(State.GetState<C.ProfileState>().GetProfile().IsOnline);
			// The slider is moved directly, without the customise page being opened by a click.
			State.GetState<DressCustomizeMenu>().SliderDressColor.Value = 100f;
			game.Frames(2);
			game.Click("Options");
			game.Until(() => State.GetState<OptionsState>().enabled, Wait);
			Assert.False(State.GetState<global::c.CustomizeMenuState>().enabled);
			// Leaving customisation for Options uploads the appearance first, so the server
			// already holds the new colour of 100.
			Assert.Contains("100", game.Server.Accounts.Single().Properties["APPEARANCE"]);
			Assert.True(State.GetState<C.ProfileState>().GetProfile().Settings.OnlineSaved);
			game.Click("Help");
			Assert.True(State.GetState<HelpPagesMenu>().enabled);
			Assert.False(State.GetState<OptionsState>().enabled);
		}
	}

	[Fact]
	public void CustomizeSliderSetsTheDressColourAndTheToggleSlidesThePanel()
	{
		using (TestGame game = TestGame.Started())
		{
			DressCustomizeMenu page = State.GetState<DressCustomizeMenu>();
			page.SliderDressColor.Value = 42f;
			game.Frames(2);
			Assert.Equal("42", State.GetState<C.ProfileState>().GetProfile().Settings["DressColor"]);
			float closed = page.CanvasToggleCustomize.GetRect().x;
			game.Click("Dress");
			game.Frames(30);
			// Over 30 frames the customise panel slides right from its closed position.
			Assert.True(page.CanvasToggleCustomize.GetRect().x > closed);
			Assert.True(page.CanvasToggleCustomizeLeft.Visible);
		}
	}

	[Fact]
	public void AcceptTogglesNextWhichOpensTheTrackSelection()
	{
		using (TestGame game = TestGame.Started())
		{
			game.Click("Play");
			AcceptMenu page = State.GetState<AcceptMenu>();
			// Next stays disabled until the rules are accepted, and accepting again withdraws it.
			Assert.False(page.ButtonNext.IsEnabled());
			game.Click("I accept the competition rules");
			Assert.True(page.ButtonNext.IsEnabled() && page.ImageAccepted.Visible);
			game.Click("I accept the competition rules");
			Assert.False(page.ButtonNext.IsEnabled());
			game.Click("I accept the competition rules");
			game.Click("Next");
			Assert.True(State.GetState<global::c.MainMenuState>().enabled);
		}
	}

	[Fact]
	public void TrackSelectionFollowsTheCalendarAndTheEdition()
	{
		using (TestGame game = TestGame.Started())
		{
			TrackSelectMenu menu = game.Tracks();
			Assert.Equal("Normal Hill", menu.LabelTrackName.GetText());
			Assert.False(menu.ButtonPrevTrack.IsEnabled());
			Assert.True(menu.CanvasTournamentRunning.Visible);
			// The first track allows training and qualification, but no tournament without a
			// qualification result.
			Assert.True(menu.ButtonTraining.IsEnabled() && menu.ButtonQualification.IsEnabled() && !menu.ButtonTournament.IsEnabled());
			game.Click(">");
			// The second track is locked, shows an activation text and disables all three race
			// buttons.
			Assert.True(menu.ImageLocked.Visible && menu.LabelTrackNameLocked.Visible);
			Assert.NotEqual(string.Empty, menu.LabelActivation.GetText());
			Assert.False(menu.ButtonTraining.IsEnabled() || menu.ButtonQualification.IsEnabled() || menu.ButtonTournament.IsEnabled());
			Assert.True(menu.CanvasTournamentNotStarted.Visible);
			game.Click(">");
			// The last track shows a code button instead of training, and there is no next track.
			Assert.True(menu.ButtonCode.Visible && !menu.ButtonTraining.Visible);
			Assert.False(menu.ButtonNextTrack.IsEnabled());
			game.Click("<");
			game.Click("<");
			game.Click("Ranking");
			// With no profile, both the nick and id parameters of the opened ranking address are
			// empty.
			Assert.Equal("http://localhost/ranking?nick=&id=", Engine.OpenedUrls.Last());
		}
	}

	[Fact]
	public void ASecondStartTakesTheTracksFromTheStoredCalendar()
	{
		string data;
		using (TestGame game = TestGame.Started())
		{
			data = game.DataPath;
			// Opening track selection in the first game stores the calendar under its data path
			// for the second start.
			game.Tracks();
		}
		using (TestGame game = TestGame.Started(data))
		{
			TrackSelectMenu menu = game.Tracks();
			Assert.Equal("Normal Hill", menu.LabelTrackName.GetText());
			Assert.True(menu.ButtonTraining.IsEnabled() && menu.ButtonQualification.IsEnabled());
		}
	}

	[Fact]
	public void ANewlyActivatedTrackIsAnnouncedOnce()
	{
		using (TestGame game = TestGame.Started())
		{
			game.Tracks();
			// Calendar entry 21 is the one behind Large Hill in these tests; a start one minute
			// ago opens it.
			game.Server.Calendar.Find(c => c.Id == 21).Start = DateTime.UtcNow.AddMinutes(-1);
			// Clearing the stored activation makes the game treat the open track as new.
			TestGame.Config.TrackActivation.Xml = null;
			game.Click("Help");
			game.Click("Play");
			game.Click("I accept the competition rules");
			game.Click("Next");
			game.Until(() => State.GetState<MessageDialog>().enabled, Wait);
			Assert.Equal("A new track is open: Large Hill!", State.GetState<MessageDialog>().Text.GetText());
			game.Click("OK");
			// After the announcement, the selection moves to the newly opened track.
			Assert.Equal("Large Hill", State.GetState<TrackSelectMenu>().LabelTrackName.GetText());
			game.Click("Help");
			game.Click("Play");
			game.Click("I accept the competition rules");
			game.Click("Next");
			game.Frames(5);
			// The second pass shows no message, so the track is announced only once.
			Assert.False(State.GetState<MessageDialog>().enabled);
		}
	}

	[Fact]
	public void TrainingStartsTheRaceAndQualificationGoesThroughLoginCheckAndEntry()
	{
		using (TestGame game = TestGame.Started())
		{
			game.Tracks();
			game.Click("Training");
			Assert.Equal((int)Magic.Game.Common.User.RaceType.TRAINING, State.GetState<global::c.UserConfigState>().GetConfig().RaceType);
			// Training goes straight into the race, closing ModeMenu.
			Assert.False(State.GetState<ModeMenu>().enabled);
		}
		using (TestGame game = TestGame.Started())
		{
			game.Tracks();
			game.Click("Qualification");
			Assert.True(State.GetState<global::c.ProfileState>().enabled);
			LogIn(game, "carl", "pw", "Register");
			game.Until(() => State.GetState<MessageDialog>().enabled, Wait);
			// Registering during a qualification also enters the account in competition 11 on the
			// server.
			Assert.Equal(11, game.Server.Accounts.Single().Entries.Single());
			Assert.StartsWith("Welcome to the qualification", State.GetState<MessageDialog>().Text.GetText());
			game.Click("OK");
			Assert.Equal((int)Magic.Game.Common.User.RaceType.QUALIFYING, State.GetState<global::c.UserConfigState>().GetConfig().RaceType);
			Assert.False(State.GetState<ModeMenu>().enabled);
		}
	}

	[Fact]
	public void TournamentEntryNeedsTheQualificationAndTakesTheTournamentsTrack()
	{
		using (TestGame game = TestGame.Started())
		{
			Register(game, "dora");
			// A qualification result in entry 11 is what enables the tournament button.
			game.Server.Accounts.Single().Results[11] = 95000;
			TrackSelectMenu menu = game.Tracks();
			Assert.True(menu.ButtonTournament.IsEnabled());
			Assert.StartsWith("Tournament running, ", menu.TextTournamentInfo.GetText());
			game.Click("Tournament");
			game.Until(() => State.GetState<MessageDialog>().enabled, Wait);
			game.Click("OK");
			Assert.Equal((int)Magic.Game.Common.User.RaceType.TOURNAMENT, State.GetState<global::c.UserConfigState>().GetConfig().RaceType);
			// The tournament's own id and weather are written to the config.
			Assert.Equal(12, State.GetState<global::c.UserConfigState>().GetConfig().TournamentId);
			Assert.Equal(1, State.GetState<global::c.UserConfigState>().GetConfig().Weather);
		}
	}

	[Fact]
	public void RedeemCodeChecksTheCodeAndUnlocksTheCodeTrack()
	{
		using (TestGame game = TestGame.Started())
		{
			TrackSelectMenu menu = game.Tracks();
			ShowTrack(game, "NightHill");
			RedeemCodeMenu page = State.GetState<RedeemCodeMenu>();
			// Both an empty code and a wrong one give the same rejection, and the code button
			// stays.
			foreach (string code in new[] { "", "abc" })
			{
				game.Click("Enter code");
				game.Type(page.TextInputCode, code);
				game.Click("Redeem");
				Assert.Equal("This code is not valid.", State.GetState<MessageDialog>().Text.GetText());
				game.Click("OK");
				game.Click("Back");
				Assert.True(menu.ButtonCode.Visible);
			}
			game.Click("Enter code");
			game.Type(page.TextInputCode, "DEF");
			game.Click("Redeem");
			Assert.Equal("Code accepted, the track is unlocked.", State.GetState<MessageDialog>().Text.GetText());
			game.Click("OK");
			Assert.False(page.enabled);
			// The accepted code is saved in the config, and training replaces the code button.
			Assert.Equal("DEF", TestGame.Config.BrireRoCode);
			Assert.True(menu.ButtonTraining.Visible && menu.ButtonTraining.IsEnabled() && !menu.ButtonCode.Visible);
		}
	}

	/// <summary>
	/// 10830 s is shown as "3 hours", 1170 s as "20 minutes", a full day as "later", and a start
	/// 300 s ago as open; NightHill has no competition whatever the time.
	/// </summary>
	[Theory]
	[InlineData("LargeHill", 3 * 3600 + 30, "Large Hill is not open yet. It opens in 3 hours.")]
	[InlineData("LargeHill", 20 * 60 - 30, "Large Hill is not open yet. It opens in 20 minutes.")]
	[InlineData("LargeHill", 24 * 3600, "Large Hill is not open yet. It opens later.")]
	[InlineData("LargeHill", -300, "Large Hill is open.")]
	[InlineData("NightHill", 0, "There is no competition on Night Hill.")]
	public void TrackActivationTellsTheResult(string track, int seconds, string message)
	{
		using (TestGame game = TestGame.Started())
		{
			game.Server.Calendar.Find(c => c.Id == 21).Start = DateTime.UtcNow.AddSeconds(seconds);
			TrackActivationMenu activation = State.GetState<TrackActivationMenu>();
			activation.TrackName = track;
			State.GetState<ModeMenu>().AddChild(activation);
			game.Until(() => State.GetState<MessageDialog>().enabled, Wait);
			Assert.Equal(message, State.GetState<MessageDialog>().Text.GetText());
		}
	}

	[Fact]
	public void OptionsCycleTheLanguageAndPersistTheSound()
	{
		string data;
		using (TestGame game = TestGame.Started())
		{
			data = game.DataPath;
			game.Click("Options");
			game.Click("Language");
			// One click moves from English to German, and another click, now on "Sprache", moves
			// back.
			Assert.Equal("de", State.GetState<global::c.UserConfigState>().GetConfig().Language);
			Assert.True(game.Shows("Deutsch") && game.Shows("Musik") && game.Shows("Optionen"));
			game.Click("Sprache");
			Assert.True(game.Shows("English") && game.Shows("Music") && game.Shows("Options"));
			game.Click("Music");
			Assert.True(game.Shows("Off"));
			// Turning music off sets the music group's volume to 0.
			Assert.Equal(0f, State.GetState<b.SoundCatalog>().GetVolume(b.SoundCatalog.SoundGroup.MUSIC));
			game.Click("Help");
		}
		using (TestGame game = TestGame.Started(data))
		{
			// The volume and the option labels survive a second start from the same data path.
			Assert.Equal(0f, State.GetState<b.SoundCatalog>().GetVolume(b.SoundCatalog.SoundGroup.MUSIC));
			game.Click("Options");
			Assert.Equal("Off", State.GetState<OptionsState>().LabelSelMusic.GetText());
			Assert.Equal("On", State.GetState<OptionsState>().LabelSelSoundFx.GetText());
		}
	}

	[Fact]
	public void HelpPagesStopAtTheEnds()
	{
		using (TestGame game = TestGame.Started())
		{
			game.Click("Help");
			HelpPagesMenu page = State.GetState<HelpPagesMenu>();
			Assert.Equal("Jumping", page.LabelTopic.GetText());
			Assert.False(page.ButtonPrevPage.IsEnabled());
			game.Click("Next");
			game.Click("Next");
			Assert.Equal("Competitions", page.LabelTopic.GetText());
			// There are three topics; the last one disables Next and the first one disables
			// Previous.
			Assert.False(page.ButtonNextPage.IsEnabled());
			game.Click("Previous");
			Assert.Equal("Flying", page.LabelTopic.GetText());
		}
	}

	[Fact]
	public void RanksAreFetchedOnceForALoggedInProfile()
	{
		using (TestGame game = TestGame.Started())
		{
			game.Click("Ranks");
			// Without a profile, Ranks fetches nothing.
			Assert.Null(State.GetState<ModeMenu>().CompetitionRanks);
			Register(game, "emil");
			game.Server.Accounts.Single().Results[12] = 123456;
			game.Click("Help");
			game.Click("Ranks");
			game.Until(TestGame.Idle, Wait);
			System.Collections.Generic.Dictionary<int, CompetitionRank> ranks = State.GetState<ModeMenu>().CompetitionRanks;
			Assert.Equal(123456, ranks[12].kf);
			Assert.Equal(1, ranks[12].kF);
			game.Click("Help");
			game.Click("Ranks");
			game.Frames(3);
			// The third visit keeps the same dictionary instance, so the ranks were not fetched
			// again.
			Assert.Same(ranks, State.GetState<ModeMenu>().CompetitionRanks);
		}
	}

	[Fact]
	public void LoginRegistersLogsInAndSyncsTheProfile()
	{
		using (TestGame game = TestGame.Started())
		{
			// The server stores the password through HashPassword, and the game must match it.
			Account account = new Account { Id = 1, Nickname = "fred", Password = B.DebugLog.HashPassword("pw") };
			game.Server.Accounts.Add(account);
			account.Properties["CONTROLS"] = "<XmlDictionary><Item Key=\"TiltSensitivity\" Value=\"0.7\" /></XmlDictionary>";
			account.Properties["APPEARANCE"] = "<XmlDictionary><Item Key=\"DressColor\" Value=\"200\" /><Item Key=\"Suit\" Value=\"0\" /></XmlDictionary>";
			TrackSelectMenu menu = game.Tracks();
			menu.AddChild<global::c.ProfileState>();
			LogIn(game, "fred", "wrong", "Log in");
			Assert.Equal("Wrong password.", State.GetState<CommandDialog>().Text.GetText());
			game.Click("OK");
			Assert.True(State.GetState<global::c.ProfileState>().enabled);
			// "Fred" logs into the account "fred", and the profile takes that account's nickname,
			// controls and appearance.
			LogIn(game, "Fred", "pw", "Log in");
			game.Until(TestGame.Idle, Wait);
			Magic.Game.Common.Profile.XmlProfile profile = State.GetState<C.ProfileState>().GetProfile();
			Assert.True(profile.IsOnline);
			Assert.Equal("0.7", profile.Controls["TiltSensitivity"]);
			Assert.Equal("200", profile.Settings["DressColor"]);
			Assert.Equal("fred", profile.Player.Nickname);
		}
	}

	[Fact]
	public void CommandDialogResultsDescribeOnlyTheLastRun()
	{
		using (TestGame game = TestGame.Started())
		{
			CommandDialog dialog = State.GetState<CommandDialog>();
			dialog.AddAnonymousCommand(new TrackActivationCommand(null, "Facebook"));
			State.GetState<ModeMenu>().AddChild(dialog);
			game.Until(() => !dialog.enabled, Wait);
			Assert.False(dialog.HasFailed());
			// The first run finishes without failure, and its command can be read back afterwards.
			Assert.NotNull(dialog.GetCommand<TrackActivationCommand>().KR);
			dialog.AddCommand(new CompetitionRanksCommand(null));
			dialog.Silent = true;
			State.GetState<ModeMenu>().AddChild(dialog);
			game.Until(() => !dialog.enabled, Wait);
			// After the second run, the first run's command is no longer found.
			Assert.Null(dialog.GetCommand<TrackActivationCommand>());
			Assert.True(dialog.HasFailed());
			// The ranks command fails, but without an error being reported.
			Assert.False(dialog.HasError());
			game.Server.Dispose();
			dialog.AddAnonymousCommand(new QualificationStartCommand(null));
			State.GetState<ModeMenu>().AddChild(dialog);
			game.Until(() => dialog.ButtonOk.Visible, Wait);
			// With the server disposed, the run fails with an error and the dialog shows the
			// connection message with its OK button.
			Assert.True(dialog.HasFailed() && dialog.HasError());
			Assert.Equal("The server could not be reached.", dialog.Text.GetText());
		}
	}

	[Fact]
	public void CalendarLockingFollowsTheQualifierStartAndTheRedeemCheck()
	{
		using (TestGame game = TestGame.Started())
		{
			game.Server.Calendar.Find(c => c.Id == 21).Start = DateTime.UtcNow.AddSeconds(2);
			TrackSelectMenu menu = game.Tracks();
			ShowTrack(game, "LargeHill");
			Assert.True(menu.ImageLocked.Visible);
			// Sleeping past the start two seconds ahead lets the track open.
			System.Threading.Thread.Sleep(2500);
			// Stepping away and back redraws the track, now unlocked.
			game.Click("<");
			game.Click(">");
			Assert.True(menu.ButtonTraining.IsEnabled());
			Assert.False(menu.ImageLocked.Visible);
			RedeemCodeMenu redeem = State.GetState<RedeemCodeMenu>();
			Assert.True(redeem.IsValidCode("ABC") && redeem.IsValidCode("GHI"));
		}
	}
}
}
