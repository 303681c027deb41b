using Magic.Game.Common.Profile;

namespace C
{
// Holds the current profile and raises ProfileChangedEvent when another one becomes current.
public class ProfileState : State
{
	public class ProfileChangedEvent
	{
	}

	private XmlProfile profile = new XmlProfile();

	public XmlProfile B()
	{
		return profile;
	}

	public XmlProfile A(string nickname, string socialId, SocialNetworkType type)
	{
		XmlProfile result = Select(nickname);
		result.Player.SocialId = socialId;
		result.Player.SocialNetworkType = type;
		return result;
	}

	public XmlProfile A(string nickname, string password)
	{
		XmlProfile result = Select(nickname);
		result.Player.Password = password;
		return result;
	}

	private XmlProfile Select(string nickname)
	{
		if (profile.Player.Nickname != nickname)
		{
			profile = new XmlProfile();
			profile.Player.Nickname = nickname;
			ControlNode.a(new ProfileChangedEvent(), true);
		}
		return profile;
	}
}
}
