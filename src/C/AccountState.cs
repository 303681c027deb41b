namespace C
{
/// <summary>
/// The edition this build runs and the account key of the current session.
/// </summary>
public class AccountState : State
{
	public XmlAppEdition Kf
	{
		get
		{
			XmlAppSectionEditions section = ConfigApp.Get<XmlAppSectionEditions>();
			return section.GetEdition(section.Current);
		}
	}

	public string Dx
	{
		get
		{
			d.LoginResult session = GetState<CommandDialog>().F();
			return session == null ? string.Empty : session.Key;
		}
	}

	public string D()
	{
		return Dx;
	}

	public int B(string trackName)
	{
		XmlAppTrack track = Kf.GetTrack(trackName);
		return track == null ? -1 : track.Id;
	}

	public string A(int trackId)
	{
		XmlAppTrack track = Kf.GetTracks().Find(t => t.Id == trackId);
		return track == null ? null : track.Name;
	}
}
}
