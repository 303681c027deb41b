using System;
using System.Collections.Generic;

namespace C
{
/// <summary>
/// The player's rank per competition (key: XmlTrackActivatorEntry.Id).
/// </summary>
public class CompetitionRanksCommand : CommandBase
{
	public Dictionary<int, CompetitionRank> kc;

	public CompetitionRanksCommand(State owner) : base(owner, "getcompetitionranks")
	{
	}
}

/// <summary>
/// The track-activation calendar of an edition.
/// </summary>
public class TrackActivationCommand : CommandBase
{
	public string EditionId;

	public string KR;

	public DateTime Kq;

	public double Kr;

	public TrackActivationCommand(State owner, string editionId) : base(owner, "getCompetitionCalendar")
	{
		EditionId = editionId;
	}

	protected override void OnReply()
	{
		Kr = global::B.DebugLog.GetTime();
	}
}

/// <summary>
/// Friend ranking of a competition or of a track and weather; Ids[0] is the own social id.
/// </summary>
public class FriendsCommand : CommandBase
{
	public int CompetitionId = -1;

	public int TrackId = -1;

	public int Weather;

	public List<string> Ids;

	public List<Ranking.FriendEntry> Lt;

	public FriendsCommand(int competitionId, List<string> ids) : base(null, "getfriendsranking")
	{
		CompetitionId = competitionId;
		Ids = ids;
	}

	public FriendsCommand(int trackId, int weather, List<string> ids) : base(null, "getfriendsranking")
	{
		TrackId = trackId;
		Weather = weather;
		Ids = ids;
	}
}

/// <summary>
/// Registration of a social-network account (nickname, social id, secret, edition, language, device).
/// </summary>
public class ScoreSubmission : CommandBase
{
	public string kz;

	public string kW;

	public string kV;

	public int LB;

	public string ku;

	public string ky;

	public string kw;

	public string kx;

	public ScoreSubmission() : base(null, "register")
	{
	}
}

/// <summary>
/// Uploads one profile property as XML.
/// </summary>
public class AppearanceSaveCommand : CommandBase
{
	public Property Key;

	public string Xml;

	public AppearanceSaveCommand(Property key, string xml) : base(null, "setproperty")
	{
		Key = key;
		Xml = xml;
	}
}

/// <summary>
/// Downloads the online copies of the profile properties.
/// </summary>
public class ProfileSyncCommand : CommandBase
{
	public Dictionary<Property, string> kC;

	public ProfileSyncCommand() : base(null, "getproperties")
	{
	}
}

/// <summary>
/// Login by nickname and password hash, or by social id; the reply is the session.
/// </summary>
public class LoginCommand : CommandBase
{
	public string Nickname;

	public string Password;

	public string SocialId;

	public string Language;

	public d.FacebookSession Session;

	public LoginCommand(string nickname, string password, string socialId) : base(null, "login")
	{
		Nickname = nickname;
		Password = password;
		SocialId = socialId;
	}
}
}
