using System.Linq;
using B;
using c;
using Magic.Game.Common.User;
using Race.Base;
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
		int stored = game.Server.StoredJumps.Count;
		Account racer = new Account { Id = 901, Nickname = "racer", Password = DebugLog.B("pw"), Edition = "Facebook" };
		racer.Results[11] = 90000;
		game.Server.Accounts.Add(racer);
		State.GetState<C.ProfileState>().A("racer", DebugLog.B("pw"));
		XmlUserConfig config = State.GetState<UserConfigState>().B();
		config.TrackName = "NormalHill";
		config.Weather = 3;
		config.RaceType = (int)type;
		config.TournamentId = type == RaceType.TOURNAMENT ? 12 : -1;
		((XmlGameUserConfig)config).FirstTimePlaying = false;
		State.GetState<ModeMenu>().B();
		game.Until(() => State.GetState<RaceStartMenuState>().h() && game.Shows("Start"), 10000);
		game.Click("Start");
		for (int i = 0; i < jumps; i++)
		{
			Jump(game, i);
		}
		game.Until(() => game.Server.StoredJumps.Count > stored, 10000);
		State.GetState<c.MenuState>().B();
		game.Frames(2);
	}

	/// <summary>Space in the wind phase, hold and release on the ramp, steer toward the reference angles, land.</summary>
	private static void Jump(TestGame game, int done)
	{
		JumpRaceState race = State.GetState<JumpRaceState>();
		game.Until(() => race.GetActiveJumper() != null && race.GetActiveJumper().CurrentState == SkiJumperState.WIND && race.GetActiveJumper().GetCurrentRound().JumpCount == done && !race.h(), 10000);
		SkiJumpPhysics jumper = (SkiJumpPhysics)race.GetActiveJumper();
		game.Frames(20);
		game.Key(KeyCode.Space);
		game.Until(() => jumper.CurrentState == SkiJumperState.RUNNING && jumper.IsReplayMode() > 0.75f);
		Engine.KeyDown(KeyCode.Space);
		game.Frames(42);
		Engine.KeyUp(KeyCode.Space);
		game.Until(() => jumper.CurrentState >= SkiJumperState.FLYING);
		float last = 0f, sinking = 0f;
		for (int i = 0; i < 1200 && jumper.CurrentState == SkiJumperState.FLYING; i++)
		{
			Engine.SetAxis("Mouse Y", -jumper.GetRunOffset() * 2f);
			if (i % 6 == 0)
			{
				sinking = (last - jumper.GetJumpLanded()) * 10f;
				last = jumper.GetJumpLanded();
			}
			// Land half a second before touching the snow, when the landing scores best.
			if (i > 60 && jumper.GetJumpLanded() < sinking * 0.5f)
			{
				Engine.KeyDown(KeyCode.Space);
			}
			game.Frames();
		}
		Engine.KeyUp(KeyCode.Space);
		game.Until(() => jumper.CurrentState == SkiJumperState.LANDING_DONE || jumper.CurrentState >= SkiJumperState.FINISH);
	}

	/// <summary>Opens the validation mode as the root does with "-validate validator secret".</summary>
	private static void Validate(TestGame game, RaceType type, int tournamentId = -1)
	{
		game.Server.Accounts.Add(new Account { Id = 900, Nickname = "validator", Password = DebugLog.B("secret") });
		XmlUserConfig config = State.GetState<UserConfigState>().B();
		config.TrackName = "NormalHill";
		config.Weather = 3;
		config.RaceType = (int)type;
		config.TournamentId = tournamentId;
		State.GetState<ModeMenu>().J();
		JumpSimulationState validation = State.GetState<JumpSimulationState>();
		validation.Mt = "validator";
		validation.MT = "secret";
		State.GetState<c.GameBaseState>().AddChild(validation);
	}

	[Fact]
	public void SubmittedQualificationJumpReplaysAsValid()
	{
		using (TestGame game = new TestGame())
		{
			Race(game, RaceType.QUALIFYING);
			Validate(game, RaceType.QUALIFYING);
			Assert.Equal(10f, Time.timeScale);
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
			game.Server.StoredJumps[0].Score += 10;
			Validate(game, RaceType.QUALIFYING);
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
			Assert.True(JumpResult.TryLoad(round.Round, out stored));
			Assert.Equal(4, stored.Jumps.Count);
			Assert.Equal(stored.FinalScore, round.Score);
			Validate(game, RaceType.TOURNAMENT, 12);
			game.Until(() => round.Status != 0, 10000);
			Assert.Equal(2, round.Status);
		}
	}

	[Fact]
	public void UnreadableRoundIsDisqualifiedAndTheRunGoesOn()
	{
		using (TestGame game = new TestGame())
		{
			game.Server.StoredJumps.Add(new StoredJump { TrackId = 1, Weather = 3, Score = 90000, Credit = 7, Round = "not a round" });
			Race(game, RaceType.QUALIFYING);
			Validate(game, RaceType.QUALIFYING);
			game.Until(() => game.Server.StoredJumps[1].Status != 0, 10000);
			Assert.Equal(-1, game.Server.StoredJumps[0].Status);
			Assert.Equal(2, game.Server.StoredJumps[1].Status);
		}
	}
}
}
