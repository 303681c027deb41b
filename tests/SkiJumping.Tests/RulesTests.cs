/*
 * Unit tests for rules classes that need no running game: the frame recorder, choosing jumper
 * physics by track or by tournament, seeded Perlin noise, and the length-prefixed commands built
 * by MessageParser.
 */
using App.Chat;
using SkiJumping;
using Xunit;

namespace SkiJumping.Tests
{
public class RulesTests
{
	[Fact]
	public void VerifyFrameChecksRecordedFramesOnly()
	{
		FrameRecorder recorder = new FrameRecorder();
		recorder.RecordFrame(1, 1f, 2f, 3f, 4f);
		recorder.RecordFrame(2, 1f, 2f, 3f, 4f);
		recorder.RecordFrame(3, 1f, 2f, 3f, 4f);
		// Frames 1 to 3 are recorded. Frames 0 and 4 were never recorded and pass with any values,
		// while a recorded frame must match exactly, so 3.001 against 3 fails.
		Assert.True(recorder.VerifyFrame(0, 9f, 9f, 9f, 9f));
		Assert.True(recorder.VerifyFrame(2, 1f, 2f, 3f, 4f));
		Assert.False(recorder.VerifyFrame(2, 1f, 2f, 3.001f, 4f));
		Assert.True(recorder.VerifyFrame(4, 9f, 9f, 9f, 9f));
	}

	[Fact]
	public void JumperPhysicsMatchesQualificationByTrackAndTournamentById()
	{
		XmlAppJumperPhysics any = new XmlAppJumperPhysics { Id = 1 };
		XmlAppJumperPhysics listed = new XmlAppJumperPhysics { Id = 2, QualificationTrackIds = new[] { 4 }, TournamentIds = new[] { 9 } };
		// A physics with no id lists applies anywhere. A listed one applies on a listed track when
		// the tournament is -1, or on any track when its tournament id is listed. (4, 8) fails
		// because 8 is not listed, even though track 4 is.
		Assert.True(any.IsActive(3, -1));
		Assert.True(listed.IsActive(4, -1));
		Assert.False(listed.IsActive(3, -1));
		Assert.True(listed.IsActive(3, 9));
		Assert.False(listed.IsActive(4, 8));

		XmlAppSectionJumperPhysics section = new XmlAppSectionJumperPhysics { Physics = new[] { listed, any } };
		// GetJumperPhysics returns the first active entry in array order, and null when none
		// applies.
		Assert.Same(listed, section.GetJumperPhysics(4, -1));
		Assert.Same(any, section.GetJumperPhysics(5, -1));
		Assert.Null(new XmlAppSectionJumperPhysics { Physics = new[] { listed } }.GetJumperPhysics(5, 1));
	}

	[Fact]
	public void PerlinNoiseIsDeterministicPerSeed()
	{
		PerlinNoise first = new PerlinNoise(42);
		PerlinNoise second = new PerlinNoise(42);
		PerlinNoise other = new PerlinNoise(43);
		bool differs = false;
		for (int i = 0; i < 20; i++)
		{
			float x = i * 0.37f - 3f;
			// The same seed gives equal 1D, 2D and 3D values at every sample. Seed 43 must differ
			// from seed 42 at least once.
			Assert.Equal(first.Noise1D(x), second.Noise1D(x));
			Assert.Equal(first.Noise2D(x, 0.5f), second.Noise2D(x, 0.5f));
			Assert.Equal(first.Noise3D(x, 0.5f, 1.25f), second.Noise3D(x, 0.5f, 1.25f));
			differs |= first.Noise2D(x, 0.5f) != other.Noise2D(x, 0.5f);
		}
		Assert.True(differs);
	}

	[Fact]
	public void PerlinGradientsAreUnitAndNoiseIsContinuous()
	{
		PerlinNoise noise = new PerlinNoise(7);
		const float step = 1f / 256f;
		for (int i = 0; i < 8; i++)
		{
			// Perlin noise is zero at integer lattice points. So the value one step off such a
			// point, divided by the step, approximates the gradient there, whose length must be
			// close to 1.
			float gx = noise.Noise2D(i + step, 2f) / step;
			float gy = noise.Noise2D(i, 2f + step) / step;
			Assert.InRange(gx * gx + gy * gy, 0.9f, 1.1f);
			float hx = noise.Noise3D(i + step, 2f, 5f) / step;
			float hy = noise.Noise3D(i, 2f + step, 5f) / step;
			float hz = noise.Noise3D(i, 2f, 5f + step) / step;
			Assert.InRange(hx * hx + hy * hy + hz * hz, 0.9f, 1.1f);
			float x = i + 0.3f;
			// A 1/256 move in z may change the value by at most 0.03.
			Assert.InRange(noise.Noise3D(x, 1.5f, 5f - step) - noise.Noise3D(x, 1.5f, 5f), -0.03f, 0.03f);
		}
	}

	[Fact]
	public void MessageParserBuildsLengthPrefixedCommands()
	{
		// Each string argument is preceded by its length, e.g. "hi there" becomes "8 hi there".
		// Null and "" become "0 ", bools go out as "1" or "0" with length 1, and ints are sent
		// bare.
		Assert.Equal("sendMessage 3 bob 8 hi there", MessageParser.BuildSendMessage("bob", "hi there"));
		Assert.Equal("add 0 ", MessageParser.BuildAdd(null));
		Assert.Equal("loginUserById 12 2 pw", MessageParser.BuildLoginUserById(12, "pw"));
		Assert.Equal("regRegister 1 a 1 b 1 c 1 0 1 d", MessageParser.BuildRegRegister("a", "b", "c", true, false, "d"));
		Assert.Equal("search 2 3 abc 0 ", MessageParser.BuildSearch(2, "abc", ""));
		Assert.Equal("getRoster", MessageParser.BuildGetRoster());
	}
}
}
