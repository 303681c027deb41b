/*
 * Drives the race mode end to end through a TestGame. Each test builds a fresh game with Race,
 * optionally editing the user config and the server before entry, then clicks, presses keys and
 * steps frames until some state becomes visible. Assertions read static views such as Jumper,
 * Config and Engine (imported with using static TestGame), plus State and RaceMode, rather than
 * values the game hands back. Separate tests cover training, qualification and tournament rounds,
 * pausing, replays, ghosts, the tutorial and scoring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using c;
using Magic.Game.Common.User;
using Race.Base;
using Servers;
using UnityEngine;
using Xunit;
using SkiJumperState = SkiJumping.SkiJumperController.SkiJumperState;
using static SkiJumping.Tests.TestGame;

namespace SkiJumping.Tests
{
/// <summary>The race mode on the placeholder hill of the Player's scenes, driven by keys and clicks.</summary>
public class RaceTests
{
	/// <summary>The game in the race mode of the given type (track NormalHill), at the start menu.</summary>
	private static TestGame Race(RaceType type, Action<XmlGameUserConfig, TestGame> setup = null)
	{
		// The setup callback runs inside EnterRace with the config. It reaches this game through
		// the closure, so it can also seed the server. A null setup is skipped by the ?.Invoke.
		TestGame game = new TestGame();
		game.EnterRace(type, config => setup?.Invoke(config, game));
		return game;
	}

	/// <summary>Logs in as a new player of the given edition (the server knows the account).</summary>
	private static void Login(TestGame game, string nickname, string edition = "Facebook")
	{
		// Ids follow the account count, so anna added after bert (Id 1) gets Id 2. The password
		// here must match the one SelectProfile is given below.
		game.Server.Accounts.Add(new Account { Id = game.Server.Accounts.Count + 1, Nickname = nickname, Password = "pw", Edition = edition });
		State.GetState<C.ProfileState>().SelectProfile(nickname, "pw");
	}

	private static JumpData LastJump
	{
		// Reads the active jumper's current jump on every access, so after a restart it reports
		// the new jump rather than a kept earlier one.
		get { return RaceMode.GetActiveJumper().GetCurrentJump(); }
	}

	[Fact]
	public void TrainingJumpShowsTheHudAndSavesAFartherJumpAsGhost()
	{
		using (TestGame game = Race(RaceType.TRAINING))
		{
			game.Click("Start");
			Assert.True(State.GetState<SkiJumpScreen>().IsVisible() && Jumper.CurrentState == SkiJumperState.WIND);
			game.TakeOff();
			// The speed text is captured right after take-off, before Fly moves on. FirstOrDefault
			// yields null if no drawn text ends in " km/h", and that null then fails the
			// comparison below.
			string takeOffShown = Engine.Drawn.Select(e => e.Text).FirstOrDefault(t => t != null && t.EndsWith(" km/h"));
			game.Fly();
			Assert.Equal(SkiJumperState.LANDING, Jumper.CurrentState);
			Assert.True(game.Shows(Jumper.JumpDistance.ToString("0.00 m")));
			SkiJumpScreen hud = State.GetState<SkiJumpScreen>();
			// The take-off value times 3.6 is shown with one decimal, e.g. 25 gives "90.0 km/h".
			Assert.Equal((Jumper.GetTakeoffTime() * 3.6f).ToString("0.0 km/h"), takeOffShown);
			Assert.True(hud.CanvasStat.Visible && hud.CanvasStat.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageStatFrontJump1").GetWidth() > 0f);
			Animation animation = Jumper.SkierObject.animation;
			string[] landing = { "telemark", "kacherl", "rodeln" };
			// Steps until none of the three landing animations is playing, then five more steps
			// check that none of them starts again.
			game.StepUntil(() => !landing.Any(animation.IsPlaying));
			game.Step(5);
			Assert.DoesNotContain(landing, animation.IsPlaying);
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
			// The result shows FinaleDistance divided by 1000, e.g. 98500 as "98.50 m". The
			// NormalHill training ghost must then parse and hold that same distance.
			Assert.True(game.Shows("Training") && game.Shows((Jumper.GetCurrentRound().FinaleDistance / 1000f).ToString("0.00 m")));
			JumpResult ghost;
			Assert.True(JumpResult.TryLoad(Config.TrainingGhosts.Single(g => g.Track == "NormalHill").Data, out ghost));
			Assert.Equal(Jumper.GetCurrentRound().FinaleDistance, ghost.FinaleDistance);
		}
	}

	[Fact]
	public void JumpLandedTooLateCrashesToTheDisqualifiedScreen()
	{
		using (TestGame game = Race(RaceType.TRAINING))
		{
			game.Click("Start");
			// With landAt 0 the jump becomes assisted and ends on the disqualified screen; Restart
			// returns to the start menu.
			game.Jump(landAt: 0f);
			Assert.True(Jumper.AssistedJump);
			game.Until(() => State.GetState<DisqualifiedState>().IsVisible());
			Assert.True(game.Shows("Disqualified!") && game.Shows("Restart") && game.Shows("Replay") && game.Shows("Menu"));
			game.Click("Restart");
			Assert.True(State.GetState<RaceStartMenuState>().IsVisible());
		}
	}

	[Fact]
	public void QualificationUsesTheServerCreditAndShowsBothRankingsWithThePlayer()
	{
		using (TestGame game = Race(RaceType.QUALIFYING, (config, g) =>
		{
			// bert holds 150000 under key 11 and has a different edition from anna's. anna logs in
			// before the race starts.
			g.Server.Accounts.Add(new Account { Id = 1, Nickname = "bert", Edition = "Other" });
			g.Server.Accounts[0].Results[11] = 150000;
			Login(g, "anna");
		}))
		{
			game.Click("Start");
			game.Until(() => State.GetState<SkiJumpScreen>().IsVisible());
			// The credit comes from the server at race start and must be nonzero before the jump.
			int credit = Jumper.GetCurrentRound().Credit;
			Assert.NotEqual(0, credit);
			game.Jump();
			game.Until(() => State.GetState<C.MessageDialog>().IsVisible(), 900);
			game.Click("OK");
			// "Rank 2" places anna behind bert. The points divide FinaleDistance by 1000 without
			// the float suffix used earlier, so an int distance drops its fraction, e.g. 98500
			// gives "98 points".
			Assert.True(game.Shows("New personal best! Rank 2, " + Jumper.GetCurrentRound().FinaleDistance / 1000 + " points."));
			game.Click("OK");
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
			// Exactly one jump reaches the server, carrying the start credit, the finale distance
			// as its score, and status 0.
			StoredJump stored = game.Server.StoredJumps.Single();
			Assert.Equal(credit, stored.Credit);
			Assert.Equal(Jumper.GetCurrentRound().FinaleDistance, stored.Score);
			Assert.Equal(0, stored.Status);
			Assert.True(game.Shows("Qualification") && game.Shows("bert") && game.Shows("anna"));
			RaceResultState result = State.GetState<RaceResultState>();
			// The international list holds bert then anna. The national list holds only anna,
			// since bert's edition differs from hers.
			Assert.Equal(new[] { "bert", "anna" }, result.InternationalEntries.Select(e => e.KX));
			Assert.Equal(new[] { "anna" }, result.NationalEntries.Select(e => e.KX));
			// The National tab shows the highlight image behind the player's row. After the race a
			// new nonzero credit replaces the one that was used.
			game.Click("National");
			Assert.True(result.CanvasRank.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBgHl").Visible);
			Assert.NotEqual(0, RaceMode.GetCredit());
			Assert.NotEqual(credit, RaceMode.GetCredit());
		}
	}

	[Fact]
	public void TournamentIsFourNumberedJumpsScoredOnTheBestThree()
	{
		using (TestGame game = Race(RaceType.TOURNAMENT, (config, g) =>
		{
			Login(g, "anna");
			g.Server.Accounts[0].Results[11] = 100000;
			g.Server.Sessions["z"] = g.Server.Accounts[0];
		}))
		{
			game.Click("Start");
			for (int n = 1; n <= 4; n++)
			{
				// Each pass waits for the jump screen in WIND with n-1 jumps already done, checks
				// the "n/4" counter, then jumps with 0.4, 0.5, 0.6 and 0.7 in turn.
				game.Until(() => State.GetState<SkiJumpScreen>().IsVisible() && Jumper.CurrentState == SkiJumperState.WIND && Jumper.GetCurrentRound().JumpCount == n - 1, 900);
				Assert.True(game.Shows(n + "/4"));
				game.Jump(0.3f + n * 0.1f);
			}
			game.Until(() => State.GetState<C.MessageDialog>().IsVisible(), 900);
			game.Click("OK");
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
			JumpResult round = Jumper.GetCurrentRound();
			// The four scores are sorted high to low. The round's FinalScore must be the sum of
			// the top three, e.g. 90, 80, 70 and 60 give 240, and the server stores that same sum.
			List<int> scores = round.Jumps.Select(j => j.FinalScore).OrderByDescending(s => s).ToList();
			Assert.Equal(4, scores.Count);
			Assert.Equal(scores.Take(3).Sum(), round.FinalScore);
			Assert.Equal(round.FinalScore, game.Server.StoredJumps.Single().Score);
			Assert.True(game.Shows("Tournament"));
			Assert.Equal("anna", State.GetState<RaceResultState>().InternationalEntries.Single().KX);
		}
	}

	[Fact]
	public void PauseByEscapeOrCornerResumesAfterCountdownAndRestartsOrLeaves()
	{
		using (TestGame game = Race(RaceType.TRAINING))
		{
			game.Click("Start");
			// Twenty frames pass before Space starts the run (RUNNING). Escape then pauses it.
			game.Frames(20);
			game.Key(KeyCode.Space);
			game.Until(() => Jumper.CurrentState == SkiJumperState.RUNNING);
			game.Key(KeyCode.Escape);
			Assert.True(RaceMode.IsGamePaused() && State.GetState<RacePausedState>().IsVisible());
			// While the game is paused, the frame index must stay fixed across 30 frames.
			int frame = Jumper.GetFrameIndex();
			game.Frames(30);
			Assert.Equal(frame, Jumper.GetFrameIndex());
			// Resume shows a countdown from 3 down to 1. Once the pause flag clears, frames
			// advance again.
			game.Click("Resume");
			Assert.True(game.Shows("3"));
			game.Until(() => game.Shows("1"));
			game.Until(() => !RaceMode.IsGamePaused());
			game.Frames(5);
			Assert.True(Jumper.GetFrameIndex() > frame);
			// A click at (1020, 5), near the top-right corner, also opens the pause screen.
			game.Click(1020f, 5f);
			Assert.True(State.GetState<RacePausedState>().IsVisible());
			// Restart from pause returns to the start menu with the pause cleared. Escape then
			// Menu leaves to the mode menu, also unpaused.
			game.Click("Restart");
			Assert.True(State.GetState<RaceStartMenuState>().IsVisible() && !RaceMode.IsGamePaused());
			game.Click("Start");
			game.Key(KeyCode.Escape);
			game.Click("Menu");
			Assert.True(State.GetState<ModeMenu>().IsVisible() && !RaceMode.IsGamePaused());
		}
	}

	[Fact]
	public void StartMenuOptionsSaveControlsOpenTheTutorialAndFindGhostsByNickname()
	{
		using (TestGame game = Race(RaceType.QUALIFYING, (config, g) =>
		{
			Account bert = new Account { Id = 1, Nickname = "bert", Edition = "Facebook" };
			g.Server.Accounts.Add(bert);
			g.Server.Sessions["b"] = bert;
			JumpResult round = new JumpResult(JumpRoundBase.DataType.QUALIFYING, 0, new Competitor { Nickname = "bert" }, null, 1);
			round.AddJump(new JumpData { FinaleJumpDistance = 99000 });
			// Stores a qualification replay for bert through raw server requests. racestart
			// returns a credit, and racedata sends that credit back with the serialized round and
			// a score of 99000, so the nickname search below can find bert.
			string credit = XElement.Parse(g.Server.Handle("<request command=\"racestart\" session=\"b\"><TrackId>1</TrackId><Weather>3</Weather></request>")).Element("Credit").Value;
			g.Server.Handle("<request command=\"racedata\" session=\"b\"><Data><Credit>" + credit + "</Credit><ReplayData>" + round.Serialize() + "</ReplayData><Score>99000</Score></Data></request>");
		}))
		{
			game.Click("Settings");
			Assert.True(game.Shows("Close") && game.Shows("Off"));
			game.Click("Beginner controls");
			// Beginner controls switches from Off to On and reaches both the config and the
			// jumper.
			Assert.True(game.Shows("On") && Config.BeginnerControls && Jumper.BeginnerControls);
			// Clicks three quarters of the way along a 460-wide span that starts at x=282, i.e. at
			// x=627. The saved TiltSensitivity must then read 2.3 to two decimals.
			game.Click(282f + 460f * 0.75f, 305f);
			game.Click("Close");
			Assert.Equal(2.3f, float.Parse(State.GetState<C.ProfileState>().GetProfile().Controls["TiltSensitivity"]), 2);
			Assert.True(game.Shows("Beginner controls"));

			game.Click("Settings");
			game.Click("Replay");
			game.Click(400f, 250f);
			game.Type("nobody");
			// After typing, the click at (672, 250) runs the search; the unknown nickname gets a
			// not-found message.
			game.Click(672f, 250f);
			game.Until(() => game.Shows("No replay found for this nickname."));
			game.Click("OK");
			game.Click(400f, 250f);
			// Six backspaces erase the six letters of "nobody" before bert is typed.
			game.Type("\b\b\b\b\b\bbert");
			game.Click(672f, 250f);
			game.Until(() => State.GetState<SkiJumpScreen>().IsVisible());
			// bert's replay runs in replay mode with bert as the round's player.
			Assert.True(RaceMode.IsReplaying() && RaceMode.GetActiveJumper().IsReplayMode());
			Assert.Equal("bert", Jumper.GetCurrentRound().Player.Nickname);

			// Escape, Restart and Settings reach the options again, where Tutorial opens the wind
			// step and hides the options.
			game.Key(KeyCode.Escape);
			game.Click("Restart");
			game.Click("Settings");
			game.Click("Tutorial");
			game.Until(() => State.GetState<TutorialWindState>().IsVisible());
			Assert.False(State.GetState<RaceOptionsState>().IsVisible());
		}
	}

	[Fact]
	public void FirstStartPlaysTheTutorialStepsAndTheEndScreenTellsTheResult()
	{
		using (TestGame game = Race(RaceType.TRAINING, (config, g) => config.FirstTimePlaying = true))
		{
			List<Type> seen = new List<Type>();
			// GetState is generic, so Watch calls it by reflection for each tutorial type. Each
			// state is recorded the first time it is visible, which yields the order in which the
			// states appeared.
			game.Watch = () =>
			{
				foreach (Type t in new[] { typeof(TutorialWindState), typeof(TutorialJumpingState), typeof(TutorialFlyingState), typeof(TutorialLandingState), typeof(TutorialEndState) })
				{
					if (((State)typeof(State).GetMethod("GetState").MakeGenericMethod(t).Invoke(null, null)).IsVisible() && !seen.Contains(t))
					{
						seen.Add(t);
					}
				}
			};
			game.Jump();
			game.StepUntil(() => State.GetState<TutorialEndState>().IsVisible());
			Assert.True(State.GetState<TutorialStartState>().StepCompleted);
			Assert.Equal(new[] { "TutorialWindState", "TutorialJumpingState", "TutorialFlyingState", "TutorialLandingState", "TutorialEndState" }, seen.Select(t => t.Name));
			string[] messages = { "Well done, all steps passed!", "The take-off failed: hold Space and release it at the edge.", "The flight failed: keep the marker in the middle.", "The landing failed: press Space just before the snow.", "The start failed: wait for calm wind." };
			// At least one outcome text must be shown, and the first-time flag must be cleared
			// afterwards.
			Assert.Contains(messages, game.Shows);
			Assert.False(Config.FirstTimePlaying);
		}
	}

	[Fact]
	public void ReplayFromTheResultRunsTheRecordedInputToTheSameDistance()
	{
		using (TestGame game = Race(RaceType.TRAINING))
		{
			game.Click("Start");
			game.Jump();
			// The live distance is kept so the replay can be checked against it. The replay must
			// reach LANDING or a later state with exactly the same float distance, then return to
			// the result.
			float live = Jumper.JumpDistance;
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
			game.Click("Replay");
			Assert.True(RaceMode.GetActiveJumper().IsReplayMode());
			game.Until(() => Jumper.CurrentState >= SkiJumperState.LANDING, 1500);
			Assert.Equal(live, Jumper.JumpDistance);
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
		}
	}

	[Fact]
	public void MenuFromTheResultLeavesTheRaceAndRRestarts()
	{
		using (TestGame game = Race(RaceType.TRAINING))
		{
			game.Click("Start");
			game.Jump();
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
			// R restarts from the result screen straight into WIND. Leaving through Menu must
			// destroy the Track object.
			game.Key(KeyCode.R);
			Assert.True(State.GetState<SkiJumpScreen>().IsVisible() && Jumper.CurrentState == SkiJumperState.WIND);
			game.Jump();
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
			game.Click("Menu");
			Assert.True(State.GetState<ModeMenu>().IsVisible() && !RaceMode.IsGamePaused());
			Assert.Null(GameObject.Find("Track"));
		}
	}

	[Fact]
	public void EarlyLandingCrashesWhileABeginnerNeverCrashes()
	{
		using (TestGame game = Race(RaceType.TRAINING))
		{
			game.Click("Start");
			// landAt 15 crashes an assisted jump. In the beginner run, the landAt 0 that
			// disqualifies a normal jump lands unassisted with under 15 telemark points and a
			// positive distance.
			game.Jump(landAt: 15f);
			Assert.True(Jumper.AssistedJump && Jumper.CurrentState == SkiJumperState.CRASH);
		}
		using (TestGame game = Race(RaceType.TRAINING, (config, g) => config.BeginnerControls = true))
		{
			game.Click("Start");
			game.Jump(landAt: 0f);
			Assert.False(Jumper.AssistedJump);
			Assert.True(LastJump.LandingTelemarkPoints < 15 && Jumper.JumpDistance > 0f);
		}
	}

	[Fact]
	public void BeginnerControlsCutTheTakeOffSpeed()
	{
		// Index 0 runs without beginner controls and index 1 with them; CameraLocked is set the
		// same way in both runs.
		float[] speed = new float[2];
		for (int k = 0; k < 2; k++)
		{
			using (TestGame game = Race(RaceType.TRAINING, (config, g) => config.BeginnerControls = k == 1))
			{
				game.Click("Start");
				Jumper.CameraLocked = true;
				game.Jump();
				speed[k] = Jumper.GetTakeoffTime();
			}
		}
		// Beginner take-off must equal 0.945 of the normal value to 3 decimals, e.g. 25.000 gives
		// 23.625.
		Assert.Equal(speed[0] * 0.945f, speed[1], 3);
	}

	[Fact]
	public void ScoringSwitchesToFlyingHillValuesAtTheKPointThreshold()
	{
		using (TestGame game = Race(RaceType.TRAINING))
		{
			XmlAppJumperConstants constants = Jumper.Constants;
			// Runs one jump with JumpMeters at the threshold and one a unit below it; the second
			// is started with R from the result screen.
			foreach (int k in new[] { constants.KpointTreshold, constants.KpointTreshold - 1 })
			{
				if (k == constants.KpointTreshold)
				{
					game.Click("Start");
				}
				else
				{
					game.Key(KeyCode.R);
				}
				game.Until(() => State.GetState<SkiJumpScreen>().IsVisible());
				Jumper.JumpMeters = k;
				game.Jump();
				bool flying = k >= constants.KpointTreshold;
				// Expected points at or above the threshold are 120 plus 1.2 per thousand units
				// past k; below it they are 60 plus 1.8. Negative totals clamp to 0. E.g. at the
				// threshold, JumpDistance*1000 = k + 5000 gives 120 + 5 * 1.2 = 126, stored as
				// 126000.
				float points = (flying ? 120f : 60f) + ((int)(Jumper.JumpDistance * 1000f) - k) / 1000f * (flying ? 1.2f : 1.8f);
				Assert.Equal((int)(Math.Max(0f, points) * 1000f), LastJump.ScoreJumpDistance);
				game.Until(() => State.GetState<RaceResultState>().IsVisible());
			}
		}
	}

	[Fact]
	public void ATrainingJumpAsFarAsTheGhostKeepsTheGhost()
	{
		using (TestGame game = Race(RaceType.TRAINING))
		{
			game.Click("Start");
			game.Jump();
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
			// The single training ghost is renamed "ghost" and written back. A replay reaching the
			// same distance must leave its serialized data unchanged, and the result then shows
			// the name.
			XmlGameUserConfig.GhostDataPair pair = Config.TrainingGhosts.Single();
			JumpResult ghost;
			JumpResult.TryLoad(pair.Data, out ghost);
			ghost.Player.Nickname = "ghost";
			pair.Data = ghost.Serialize();
			game.Click("Replay");
			game.Until(() => State.GetState<RaceResultState>().IsVisible(), 1500);
			Assert.Equal(ghost.Serialize(), Config.TrainingGhosts.Single().Data);
			Assert.True(game.Shows("ghost"));
		}
	}
}
}
