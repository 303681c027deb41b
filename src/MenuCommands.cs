/// <summary>
/// One competition rank of the player.
/// </summary>
public class CompetitionRank
{
	public bool kE;

	public int kf;

	public int kF;
}

/// <summary>
/// Qualification request before a qualification race; LM is an optional server message.
/// </summary>
public class QualificationStartCommand : CommandBase
{
	public string LM;

	public QualificationStartCommand(State owner) : base(owner, "startqualification")
	{
	}
}

/// <summary>
/// Tournament request before a tournament race.
/// </summary>
public class TournamentStartCommand : CommandBase
{
	public class Tournament
	{
		public int LO;

		public string LP;

		public int Lr;

		public bool Lo;

		public int Ls;

		public int LS;
	}

	public Tournament Lm;

	public TournamentStartCommand(State owner) : base(owner, "starttournament")
	{
	}
}

/// <summary>
/// Binds the current account to a social-network id.
/// </summary>
public class SocialLoginCommand : CommandBase
{
	public string SocialId;

	public SocialLoginCommand(string socialId) : base(null, "sociallogin")
	{
		SocialId = socialId;
	}

	public string GetSocialId()
	{
		return SocialId;
	}
}
