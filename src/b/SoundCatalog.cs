using System.Collections.Generic;

namespace b
{
/// <summary>
/// Volume per sound group (1 = on, 0 = off); a group not set yet has its stored volume.
/// </summary>
public class SoundCatalog : State
{
	public enum SoundGroup
	{
		MUSIC,
		AMBIENCE
	}

	private readonly Dictionary<SoundGroup, float> volumes = new Dictionary<SoundGroup, float>();

	public void SetVolume(SoundGroup group, float volume)
	{
		volumes[group] = volume;
	}

	public float GetVolume(SoundGroup group)
	{
		float volume;
		if (volumes.TryGetValue(group, out volume))
		{
			return volume;
		}
		SoundGroupPair stored = ((XmlGameUserConfig)GetState<c.UserConfigState>().GetConfig()).SoundVolumes.Find(p => p.Id == group.ToString());
		return stored != null ? stored.Value : 1f;
	}
}
}
