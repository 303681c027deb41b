using Magic.Game.Common.Profile;

namespace C
{
/// <summary>
/// Holds the current profile and raises ProfileChangedEvent when another one becomes current.
/// </summary>
public class ProfileState : State
{
	public class ProfileChangedEvent
	{
	}

	private XmlProfile profile = new XmlProfile();

	public XmlProfile GetProfile()
	{
		return profile;
	}

	public XmlProfile SelectProfile(string nickname, string socialId, SocialNetworkType type)
	{
		XmlProfile result = Select(nickname);
		result.Player.SocialId = socialId;
		result.Player.SocialNetworkType = type;
		return result;
	}

	public XmlProfile SelectProfile(string nickname, string password)
	{
		XmlProfile result = Select(nickname);
		result.Player.Password = password;
		return result;
	}

	private XmlProfile Select(string nickname)
	{
		if (profile.Player.Nickname != nickname)
		{
			XmlProfile previous = profile;
			profile = new XmlProfile();
			profile.Player.Nickname = nickname;
			// A first login keeps the guest's dress until the server's copy arrives.
			if (previous.IsDefaultProfile)
			{
				foreach (System.Collections.Generic.KeyValuePair<string, string> entry in previous.Settings)
				{
					profile.Settings[entry.Key] = entry.Value;
				}
			}
			ControlNode.Broadcast(new ProfileChangedEvent(), true);
		}
		return profile;
	}
}
}
