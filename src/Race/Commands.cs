/*
 * Command objects for the race requests. Each passes its request name to CommandBase and carries
 * its inputs as public fields; fields no constructor sets, such as Credit, Rank or
 * NationalEntries, are left for the reply. A track constructor and a tournament constructor share
 * each class, and the identifier a constructor does not set stays at -1. ValidationModeState
 * queues UncheckedGamesCommand on the CommandDialog and reads its list once that dialog closes.
 */
using System.Collections.Generic;

/// <summary>Registers a race start (track and weather, or tournament); answers the credit.</summary>
public class RaceStartCommand : CommandBase
{
	/// <summary>
	/// Stays -1 when the tournament constructor runs, which also leaves Weather at 0.
	/// </summary>
	public int TrackId = -1;
	public int Weather;
	/// <summary>
	/// Stays -1 when the track constructor runs, so each constructor fills only one of the two
	/// keys.
	/// </summary>
	public int TournamentId = -1;
	public bool IsPrivate;
	public int Credit;
	public float CreditFactor;

	public RaceStartCommand(State owner, int trackId, int weather) : base(owner, "racestart")
	{
		TrackId = trackId;
		Weather = weather;
	}

	/// <summary>
	/// Tournament start: TrackId stays -1 and Weather 0, whatever the tournament's own track is.
	/// </summary>
	public RaceStartCommand(State owner, int tournamentId, bool isPrivate) : base(owner, "racestart")
	{
		TournamentId = tournamentId;
		IsPrivate = isPrivate;
	}
}

/// <summary>Ranking lists (national, international) of a track and weather, or of a tournament.</summary>
public class RaceSetupCommand : CommandBase
{
	public int TrackId = -1;
	public int Weather;
	public int TournamentId = -1;
	public int Rows;
	public List<C.Ranking.FriendEntry> NationalEntries;
	public List<C.Ranking.FriendEntry> InternationalEntries;

	/// <summary>
	/// Track and weather ranking: TournamentId stays -1.
	/// </summary>
	public RaceSetupCommand(State owner, int trackId, int weather, int rows) : base(owner, "racesetup")
	{
		TrackId = trackId;
		Weather = weather;
		Rows = rows;
	}

	/// <summary>
	/// Tournament ranking: TrackId stays -1 and Weather stays 0.
	/// </summary>
	public RaceSetupCommand(State owner, int tournamentId, int rows) : base(owner, "racesetup")
	{
		TournamentId = tournamentId;
		Rows = rows;
	}
}

/// <summary>Submits a finished round; answers rank, credit, points, bonus, record markers and whether it newly qualified.</summary>
public class RaceDataCommand : CommandBase
{
	/// <summary>
	/// A struct, so the constructor keeps a copy in Data; changing the caller's Request afterwards
	/// does not change the command.
	/// </summary>
	public struct Request
	{
		public int Credit;
		public string ReplayData;
		public int Score;
		public int TimeoutMilliseconds;
	}

	public Request Data;
	public int Rank;
	public int TotalCredit;
	public int Points;
	public int Bonus;
	public List<int> Record;
	public bool Qualified;

	public RaceDataCommand(State owner, Request data) : base(owner, "racedata")
	{
		Data = data;
	}
}

/// <summary>Fetches a player's stored round (ghost) by nickname.</summary>
public class GhostLoadCommand : CommandBase
{
	/// <summary>
	/// NAME is the only named mode, so every ghost is fetched by Nickname.
	/// </summary>
	public enum GhostModes
	{
		NAME
	}

	public GhostModes Mode;
	public string Nickname;
	public int TrackId = -1;
	public int Weather;
	public int TournamentId = -1;
	public bool IsPrivate;
	public string GhostData;

	/// <summary>
	/// Track ghost: TournamentId stays -1 and IsPrivate false.
	/// </summary>
	public GhostLoadCommand(State owner, GhostModes mode, string nickname, int trackId, int weather) : base(owner, "ghostload")
	{
		Mode = mode;
		Nickname = nickname;
		TrackId = trackId;
		Weather = weather;
	}

	/// <summary>
	/// Tournament ghost: TrackId stays -1 and Weather 0.
	/// </summary>
	public GhostLoadCommand(State owner, GhostModes mode, string nickname, int tournamentId, bool isPrivate) : base(owner, "ghostload")
	{
		Mode = mode;
		Nickname = nickname;
		TournamentId = tournamentId;
		IsPrivate = isPrivate;
	}
}

/// <summary>Fetches unchecked stored jumps from item index From, for validation.</summary>
public class UncheckedGamesCommand : CommandBase
{
	public class UncheckedGame
	{
		public int kO;
		public int kq;
		public bool kR;
		public int kp;
		public int kn;
		public string kQ;
	}

	public int TrackId;
	public int Weather;
	public int TournamentId;
	public int From;
	/// <summary>
	/// Starts as an empty list, not null, so ValidationModeState can read its Count even when the
	/// reply brings no entries; an empty list ends that validation run.
	/// </summary>
	public List<UncheckedGame> kN = new List<UncheckedGame>();

	/// <summary>
	/// No -1 defaults here, so every key comes from the caller; ValidationModeState passes
	/// TournamentId -1 for a non-tournament race.
	/// </summary>
	public UncheckedGamesCommand(State owner, int trackId, int weather, int tournamentId, int from) : base(owner, "getuncheckedgames")
	{
		TrackId = trackId;
		Weather = weather;
		TournamentId = tournamentId;
		From = from;
	}
}

/// <summary>"setcheckedgame": the verdict on a stored jump (2 valid, -1 invalid).</summary>
public class CheckedGameCommand : CommandBase
{
	public int TrackId = -1;
	public int Weather;
	public int TournamentId = -1;
	public int Game;
	public int Status;
	public string Message;
	public int Credit;

	/// <summary>
	/// Tournament verdict: TrackId stays -1 and Weather 0.
	/// </summary>
	public CheckedGameCommand(State owner, int tournamentId, int game, int status, string message, int credit) : base(owner, "setcheckedgame")
	{
		TournamentId = tournamentId;
		Game = game;
		Status = status;
		Message = message;
		Credit = credit;
	}

	/// <summary>
	/// Track verdict: TournamentId stays -1.
	/// </summary>
	public CheckedGameCommand(State owner, int trackId, int weather, int game, int status, string message, int credit) : base(owner, "setcheckedgame")
	{
		TrackId = trackId;
		Weather = weather;
		Game = game;
		Status = status;
		Message = message;
		Credit = credit;
	}
}
