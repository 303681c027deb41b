/*
 * Game-specific settings added to XmlUserConfig. TutorialStartState sets FirstTimePlaying to false
 * and saves, so the default true lasts only until the first tutorial starts.
 */
using System.Collections.Generic;

public class XmlGameUserConfig : Magic.Game.Common.User.XmlUserConfig
{
	public class GhostDataPair
	{
		public string Track;

		public string Data;
	}

	public string LastActivatedTrack;

	public string BrireRoCode = string.Empty;

	public bool AcceptedLicense;

	public List<GhostDataPair> TrainingGhosts = new List<GhostDataPair>();

	public List<SoundGroupPair> SoundVolumes = new List<SoundGroupPair>();

	public string GhostParam;

	public bool BeginnerControls;

	public bool FirstTimePlaying = true;

	public List<App.Ads.DigaLiveData> Diga = new List<App.Ads.DigaLiveData>();
}

public class SoundGroupPair
{
	public string Id;

	public float Value;
}
