/*
 * Checks the rankings across screens, using a GameServer whose accounts and stored results each
 * test seeds directly. LogIn adds a player the server knows and selects that profile.
 * Qualification runs a first qualification jump for anna, who logs in by social id, and stops at
 * the first message dialog, so tests click OK to continue. Results are set in each Account's
 * Results before the screen that reads them fetches.
 */
using System.Linq;
using C;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Servers;
using UnityEngine;
using Xunit;

namespace SkiJumping.Tests
{
/// <summary>Result rows, the Ranks page, ranks fetched again after a race and the "qualified" message.</summary>
public class RankingTests
{
	/// <summary>Logs in as a new player the server knows.</summary>
	private static Account LogIn(TestGame game, string nickname)
	{
		// Returns the account so a test can set its results after logging in.
		Account account = new Account { Id = game.Server.Accounts.Count + 1, Nickname = nickname, Password = "pw", Edition = "Facebook" };
		game.Server.Accounts.Add(account);
		State.GetState<C.ProfileState>().SelectProfile(nickname, "pw");
		return account;
	}

	/// <summary>A first qualification jump on NormalHill of the FACEBOOK player anna (friends 003 and 004), at its first message.</summary>
	private static TestGame Qualification(params Account[] friends)
	{
		GameServer server = new GameServer();
		server.Accounts.Add(new Account { Id = 1, Nickname = "anna", SocialId = "100000000000001", Edition = "Facebook" });
		server.Accounts.AddRange(friends);
		TestGame game = new TestGame(null, server);
		// Login happens inside the race setup, and IsOnline is forced on for the selected profile.
		game.EnterRace(RaceType.QUALIFYING, config => State.GetState<C.ProfileState>().SelectProfile("anna", "100000000000001", SocialNetworkType.FACEBOOK).IsOnline = true);
		game.Click("Start");
		game.Jump();
		game.Until(() => State.GetState<MessageDialog>().IsVisible(), 1500);
		// Two more frames pass after the dialog appears before the game is returned.
		game.Frames(2);
		return game;
	}

	[Fact]
	public void ResultRowsRunDownFromRankOneInsideThePanel()
	{
		Account dora = new Account { Id = 2, Nickname = "dora", SocialId = "100000000000004", Edition = "Facebook" };
		Account carl = new Account { Id = 3, Nickname = "carl", SocialId = "100000000000003", Edition = "Facebook" };
		// dora's 250000 and carl's 1000 put anna's jump between them in the rows checked below.
		dora.Results[11] = 250000;
		carl.Results[11] = 1000;
		using (TestGame game = Qualification(dora, carl))
		{
			game.Click("OK");
			game.Click("OK");
			RaceResultState result = State.GetState<RaceResultState>();
			game.Until(() => result.IsVisible());
			game.Click("Friends");
			game.Until(() => TestGame.Idle() && game.Shows("carl"));
			// Visible rows are sorted by screen y and read as rank, name and percent. With three
			// rows the percents 33, 66 and 100 equal rank*100/3 truncated. Each row must lie
			// inside the panel's vertical bounds.
			Control[] rows = result.CanvasRanking.GetChildren().Where(r => r.Visible).OrderBy(r => r.ScreenRect.y).ToArray();
			Assert.Equal(new[] { "1 dora 33%", "2 anna 66%", "3 carl 100%" }, rows.Select(r => string.Join(" ", new[] { "LabelRank", "LabelName", "LabelPercent" }.Select(id => r.GetControlById<Label>(id).GetText()))));
			Assert.All(rows, r => Assert.True(r.ScreenRect.y >= result.CanvasRanking.ScreenRect.y && r.ScreenRect.yMax <= result.CanvasRanking.ScreenRect.yMax));
		}
	}

	[Fact]
	public void RanksPageListsTrackQualificationPointsAndRank()
	{
		using (TestGame game = TestGame.Started())
		{
			game.Tracks();
			game.Click("Help");
			Account emil = LogIn(game, "emil");
			emil.Results[11] = 90000;
			// 123456 is shown as "123.46 points", i.e. divided by 1000 and rounded to two
			// decimals. A track with no result shows "--".
			emil.Results[12] = 123456;
			game.Click("Ranks");
			game.Until(TestGame.Idle);
			string[] shown = { "Normal Hill", "Large Hill", "You are qualified for the tournament.", "You are not qualified for the tournament.", "123.46 points, rank 1", "--" };
			// Only these texts are kept and sorted by y then x, so each track name is followed by
			// its qualification line and then its points line.
			Assert.Equal(new[] { "Normal Hill", "You are qualified for the tournament.", "123.46 points, rank 1", "Large Hill", "You are not qualified for the tournament.", "--" },
				Engine.Drawn.Where(e => shown.Contains(e.Text)).OrderBy(e => e.Rect.y).ThenBy(e => e.Rect.x).Select(e => e.Text));
		}
	}

	[Fact]
	public void RanksAreFetchedAgainWhenTheMenuOpensAfterARace()
	{
		using (TestGame game = TestGame.Started())
		{
			Account anna = LogIn(game, "anna");
			Assert.False(game.Tracks().ButtonTournament.IsEnabled());
			// The qualifying result the server holds by the time the next race ends.
			anna.Results[11] = 90000;
			// The training race ends through Menu. Reopening the menu must fetch the new result,
			// which enables the tournament button.
			game.EnterRace(RaceType.TRAINING);
			game.Click("Menu");
			game.Until(() => State.GetState<ModeMenu>().IsVisible());
			Assert.True(game.Tracks().ButtonTournament.IsEnabled());
		}
	}

	[Fact]
	public void FirstJumpPastTheThresholdShowsTheQualifiedMessageFirst()
	{
		using (TestGame game = Qualification())
		{
			// With no friends, the first dialog is the qualified message, and the post text names
			// the track.
			Assert.True(game.Shows("Qualified! You can now jump in the tournament."));
			Assert.Equal("I qualified for the tournament on Normal Hill!", State.GetState<RacePostState>().PostMessage);
		}
	}
}
}
