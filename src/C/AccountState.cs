/*
 * Reads the current edition and the session key from the configuration and from CommandDialog on
 * every access; nothing is cached.
 */
namespace C
{
/// <summary>
/// The edition this build runs and the account key of the current session.
/// </summary>
public class AccountState : State
{
	public XmlAppEdition Edition
	{
		get
		{
			XmlAppSectionEditions section = ConfigApp.Get<XmlAppSectionEditions>();
			// Looks the current edition up by name on each call.
			return section.GetEdition(section.Current);
		}
	}

	public string AccountKey
	{
		get
		{
			d.LoginResult session = GetState<CommandDialog>().GetSession();
			// Returns an empty string until a login through CommandDialog has produced a session.
			return session == null ? string.Empty : session.Key;
		}
	}

	public string GetAccountKey()
	{
		return AccountKey;
	}

	public int GetTrackIndex(string trackName)
	{
		XmlAppTrack track = Edition.GetTrack(trackName);
		// Returns -1 for an unknown track name.
		return track == null ? -1 : track.Id;
	}

	public string GetTrackName(int trackId)
	{
		XmlAppTrack track = Edition.GetTracks().Find(t => t.Id == trackId);
		// Returns the first track with a matching Id, or null when there is none.
		return track == null ? null : track.Name;
	}
}
}
