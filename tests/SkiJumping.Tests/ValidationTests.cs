using System.Globalization;
using System.Linq;
using B;
using Magic.Game.Common.User;
using Servers;
using UnityEngine;
using Xunit;
using SkiJumperState = SkiJumping.SkiJumperController.SkiJumperState;

namespace SkiJumping.Tests
{
/// <summary>The validation mode (JumpSimulationState) replaying what the server stand-in stored.</summary>
public class ValidationTests
{
	/// <summary>Plays a logged-in race of the given type on the placeholder hill: jumps until the round is submitted.</summary>
	private static void Race(TestGame game, RaceType type, int jumps = 1)
	{
		// The count is taken before racing, so the wait further down passes only once this race
		// adds a jump, even when a test has already seeded one.
		int stored = game.Server.StoredJumps.Count;
		Account racer = new Account { Id = 901, Nickname = "racer", Password = DebugLog.HashPassword("pw"), Edition = "Facebook" };
		racer.Results[11] = 90000;
		game.Server.Accounts.Add(racer);
		State.GetState<C.ProfileState>().SelectProfile("racer", DebugLog.HashPassword("pw"));
		game.EnterRace(type);
		game.Click("Start");
		for (int i = 0; i < jumps; i++)
		{
			// Each jump waits until the round counts exactly i jumps, so a jump never starts
			// before the previous one has been recorded.
			game.Until(() => TestGame.Jumper.CurrentState == SkiJumperState.WIND && TestGame.Jumper.GetCurrentRound().JumpCount == i, 10000);
			game.Jump();
		}
		game.Until(() => game.Server.StoredJumps.Count > stored, 10000);
		State.GetState<c.MenuState>().Open();
		game.Frames(2);
	}

	/// <summary>
	/// Opens the validation mode as a second Player started with "-validate validator secret" on a fresh data
	/// folder does; a tournament's validator has its tournament in its user config.
	/// </summary>
	private static void Validate(TestGame game, int tournamentId = -1, bool visible = true)
	{
		game.Server.Accounts.Add(new Account { Id = 900, Nickname = "validator", Password = DebugLog.HashPassword("secret") });
		// The new game uses a fresh temporary folder but shares the server. The outer game's
		// Dispose later resets the engine and disposes that shared server.
		new TestGame(null, game.Server);
		if (tournamentId >= 0)
		{
			TestGame.Config.RaceType = (int)RaceType.TOURNAMENT;
			TestGame.Config.TournamentId = tournamentId;
		}
		State.GetState<ModeMenu>().Close();
		JumpSimulationState validation = State.GetState<JumpSimulationState>();
		validation.Nickname = "validator";
		validation.Password = "secret";
		validation.ShowJumper = visible;
		State.GetState<c.GameBaseState>().AddChild(validation);
	}

	[Fact]
	public void FreshValidatorReplaysTheSubmittedQualificationJumpAsValid()
	{
		using (TestGame game = new TestGame())
		{
			Race(game, RaceType.QUALIFYING);
			// On a device whose locale writes decimal commas.
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
			try
			{
				Validate(game);
				// Adding the validation mode is expected to raise the time scale to 10 at once.
				Assert.Equal(10f, Time.timeScale);
				game.Until(() => game.Server.StoredJumps[0].Status != 0, 10000);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			Assert.Equal(2, game.Server.StoredJumps[0].Status);
		}
	}

	[Fact]
	public void ValidatorWithoutAVisibleJumperReplaysToo()
	{
		using (TestGame game = new TestGame())
		{
			Race(game, RaceType.QUALIFYING);
			Validate(game, visible: false);
			game.Until(() => game.Server.StoredJumps[0].Status != 0, 10000);
			Assert.Equal(2, game.Server.StoredJumps[0].Status);
		}
	}

	[Fact]
	public void AlteredDistanceIsReportedInvalid()
	{
		using (TestGame game = new TestGame())
		{
			Race(game, RaceType.QUALIFYING);
			// Changing the stored score by 10 makes it disagree with the replayed jump, so the
			// validator must reject it.
			game.Server.StoredJumps[0].Score += 10;
			Validate(game);
			game.Until(() => game.Server.StoredJumps[0].Status != 0, 10000);
			Assert.Equal(-1, game.Server.StoredJumps[0].Status);
		}
	}

	[Fact]
	public void TournamentRoundOfFourJumpsIsCheckedByItsFinalScore()
	{
		using (TestGame game = new TestGame())
		{
			Race(game, RaceType.TOURNAMENT, 4);
			StoredJump round = game.Server.StoredJumps.Single();
			JumpResult stored;
			// The four jumps are stored as one round whose Score is the round's final score, and
			// the validator checks that final score.
			Assert.True(JumpResult.TryLoad(round.Round, out stored));
			Assert.Equal(4, stored.Jumps.Count);
			Assert.Equal(stored.FinalScore, round.Score);
			Validate(game, 12);
			game.Until(() => round.Status != 0, 10000);
			Assert.Equal(2, round.Status);
		}
	}

	[Fact]
	public void UnreadableRoundIsDisqualifiedAndTheRunGoesOn()
	{
		using (TestGame game = new TestGame())
		{
			// The seeded round sits at index 0 and the racer's jump at index 1. Reaching a verdict
			// on index 1 shows the run continued after the bad round.
			game.Server.StoredJumps.Add(new StoredJump { TrackId = 1, Weather = 3, Score = 90000, Credit = 7, Round = "not a round" });
			Race(game, RaceType.QUALIFYING);
			Validate(game);
			game.Until(() => game.Server.StoredJumps[1].Status != 0, 10000);
			Assert.Equal(-1, game.Server.StoredJumps[0].Status);
			Assert.Equal(2, game.Server.StoredJumps[1].Status);
		}
	}
}
}
