/// <summary>Deterministic xorshift generator: the same seed gives the same draws on every platform.</summary>
public class SeededRandom
{
	private uint state;

	public SeededRandom(int seed)
	{
		state = (uint)seed ^ 0x9E3779B9u;
		if (state == 0)
		{
			state = 1;
		}
	}

	private uint Next()
	{
		state ^= state << 13;
		state ^= state >> 17;
		state ^= state << 5;
		return state;
	}

	/// <summary>In [0, 1).</summary>
	public float NextFloat()
	{
		return (Next() >> 8) * (1f / 16777216f);
	}

	/// <summary>In [0, n).</summary>
	public int NextInt(int n)
	{
		return (int)((ulong)Next() * (uint)n >> 32);
	}
}
