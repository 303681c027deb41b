/*
 * Checks how JumpResult combines jumps for each round type and that Serialize and TryLoad keep the
 * jumps, the appearance and the frame and event logs. Round adds jumps whose distances rise by
 * 1000 from 100000 in the order given, so every asserted distance points to one jump.
 */
using c;
using SkiJumping;
using Xunit;

namespace SkiJumping.Tests
{
public class JumpResultTests
{
	static JumpData Jump(int score, int distance)
	{
		return new JumpData { FinalScore = score, FinaleJumpDistance = distance };
	}

	static JumpResult Round(JumpRoundBase.DataType type, params int[] scores)
	{
		JumpResult result = new JumpResult(type, 1, null, null, 0);
		for (int i = 0; i < scores.Length; i++)
		{
			result.AddJump(Jump(scores[i], 100000 + i * 1000));
		}
		return result;
	}

	[Fact]
	public void LatestJumpIsTheResultForTrainingAndQualification()
	{
		foreach (JumpRoundBase.DataType type in new[] { JumpRoundBase.DataType.TRAINING, JumpRoundBase.DataType.QUALIFYING })
		{
			JumpResult result = Round(type, 90, 70);
			// With scores 90 then 70, the latest jump wins: the score is 70, the distance is the
			// second jump's 101000, and both jumps are counted.
			Assert.Equal(70, result.FinalScore);
			Assert.Equal(101000, result.FinaleDistance);
			Assert.Equal(2, result.JumpCount);
		}
	}

	[Fact]
	public void FourJumpsDropTheLowestAndFewerAllCount()
	{
		JumpResult result = Round(JumpRoundBase.DataType.TOURNAMENT, 90, 70, 80);
		// Three tournament jumps all count: 90 + 70 + 80 = 240. A fourth jump gives 340, and
		// dropping the lowest 70 leaves 270. The distance stays 102000, the longest, not the
		// latest 99000.
		Assert.Equal(240, result.FinalScore);
		result.AddJump(Jump(100, 99000));
		Assert.Equal(270, result.FinalScore);
		Assert.Equal(102000, result.FinaleDistance);
	}

	[Fact]
	public void TiedLowestDropsOnlyTheEarliest()
	{
		JumpResult result = Round(JumpRoundBase.DataType.TOURNAMENT, 80, 70, 70, 90);
		// 80 + 70 + 70 + 90 = 310, and dropping a single 70 gives 240.
		Assert.Equal(240, result.FinalScore);
		Assert.Equal(103000, result.FinaleDistance);
	}

	[Fact]
	public void SerializeAndTryLoadKeepJumpsAppearanceAndLogs()
	{
		JumperAppearance appearance = new JumperAppearance { Suit = 2, DressColor = 0.25f };
		JumpResult result = new JumpResult(JumpRoundBase.DataType.TOURNAMENT, 3, new Competitor(), appearance, 7);
		JumpData jump = Jump(95, 123400);
		jump.FrameLog.RecordFrame(1, 1.5f, -2.25f, 20f, 0.1f);
		jump.FrameLog.RecordFrame(2, 1.75f, -2.5f, 21f, 0.2f);
		jump.Timeline.RecordEvent(5, 0, 1f);
		result.AddJump(jump);

		Assert.True(JumpResult.TryLoad(result.Serialize(), out JumpResult loaded));
		Assert.Equal(95, loaded.FinalScore);
		Assert.Equal(123400, loaded.FinaleDistance);
		Assert.Equal(7, loaded.PhysicsRevision);
		JumperAppearance loadedAppearance = (JumperAppearance)loaded.Appearance;
		Assert.Equal(2, loadedAppearance.Suit);
		Assert.Equal(0.25f, loadedAppearance.DressColor);
		JumpData loadedJump = Assert.Single(loaded.Jumps);
		Assert.True(loadedJump.FrameLog.VerifyFrame(1, 1.5f, -2.25f, 20f, 0.1f));
		// A frame differing only in its last value (0.3 against the recorded 0.1) fails the check.
		Assert.False(loadedJump.FrameLog.VerifyFrame(1, 1.5f, -2.25f, 20f, 0.3f));
		Assert.True(loadedJump.Timeline.ReadEvent(5, out int control, out float value));
		Assert.Equal(0, control);
		Assert.Equal(1f, value);
	}

	[Fact]
	public void TryLoadOfNullOrGarbageFails()
	{
		Assert.False(JumpResult.TryLoad(null, out _));
		Assert.False(JumpResult.TryLoad("not a round", out _));
	}
}
}
