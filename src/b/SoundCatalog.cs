using System.Collections.Generic;

namespace b
{
// Volume per sound group (1 = on, 0 = off).
public class SoundCatalog : State
{
	public enum SoundGroup
	{
		MUSIC,
		AMBIENCE
	}

	private readonly Dictionary<SoundGroup, float> volumes = new Dictionary<SoundGroup, float>();

	public void A(SoundGroup group, float volume)
	{
		volumes[group] = volume;
	}
}
}
