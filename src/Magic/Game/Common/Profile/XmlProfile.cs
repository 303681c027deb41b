namespace Magic.Game.Common.Profile
{
public enum SocialNetworkType
{
	NONE,
	FACEBOOK
}

public class XmlPlayer
{
	public string Nickname;

	public SocialNetworkType SocialNetworkType;

	public string SocialId;

	public string Password;
}

/// <summary>
/// A player's profile; the default profile (no nickname) stands until a login.
/// </summary>
public class XmlProfile
{
	public XmlPlayer Player = new XmlPlayer();

	public XmlDictionary Settings = new XmlDictionary();

	public XmlDictionary Controls = new XmlDictionary();

	public bool IsOnline;

	public bool IsDefaultProfile
	{
		get
		{
			return string.IsNullOrEmpty(Player.Nickname);
		}
	}
}
}
