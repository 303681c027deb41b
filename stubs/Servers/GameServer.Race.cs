// Stand-in for the game server's race side: a credit (the physics seed) per race start, result submission
// with rank, points, record markers and whether the jump newly reached the track's tournament threshold,
// national and international rankings from the submitted results, and ghosts (the best submitted round) by
// nickname. Every submitted round is also kept unchecked.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Servers
{
public partial class GameServer
{
	private sealed class RaceStart
	{
		public Account Account;
		public int Key;
		public int TrackId;
		public int Weather;
		public int TournamentId;
		public bool Used;
	}

	private readonly Dictionary<int, RaceStart> starts = new Dictionary<int, RaceStart>();
	private readonly Dictionary<(int, int), string> ghosts = new Dictionary<(int, int), string>();

	/// <summary>Results key: the tournament, else the track's qualifier of the calendar, else track and weather.</summary>
	private int RaceKey(int trackId, int weather, int tournamentId)
	{
		if (tournamentId >= 0)
		{
			return tournamentId;
		}
		Competition qualifier = Calendar.Find(c => c.IsQualifier && c.TrackId == trackId);
		return qualifier != null ? qualifier.Id : -(1000 * trackId + weather);
	}

	private int RaceKey(Call call)
	{
		return RaceKey(call.Int("TrackId", -1), call.Int("Weather"), call.Int("TournamentId", -1));
	}

	[Command("racestart")]
	private void RaceStartCommand(Call call)
	{
		int tournament = call.Int("TournamentId", -1);
		Competition competition = Calendar.Find(c => c.Id == tournament && !c.IsQualifier);
		if (call.Account == null || competition != null && !Qualified(call.Account, competition))
		{
			call.Refuse();
			return;
		}
		int credit = 100000 + starts.Count * 97 + call.Account.Id;
		starts[credit] = new RaceStart { Account = call.Account, Key = RaceKey(call), TrackId = call.Int("TrackId", -1), Weather = call.Int("Weather"), TournamentId = tournament };
		call.Set("Credit", credit);
		call.Set("CreditFactor", 1);
	}

	[Command("racedata")]
	private void RaceData(Call call)
	{
		XElement data = call.Request.Element("Data");
		int credit = (int?)data?.Element("Credit") ?? 0;
		int score = (int?)data?.Element("Score") ?? 0;
		RaceStart start;
		if (call.Account == null || !starts.TryGetValue(credit, out start) || start.Account != call.Account || start.Used)
		{
			call.Refuse();
			return;
		}
		start.Used = true;
		Competition tournament = Calendar.Find(c => !c.IsQualifier && c.TrackId == start.TrackId);
		bool wasQualified = tournament != null && Qualified(call.Account, tournament);
		string round = (string)data.Element("ReplayData");
		StoredJumps.Add(new StoredJump { TrackId = start.TrackId, Weather = start.Weather, TournamentId = start.TournamentId, Score = score, Credit = credit, Round = round });
		int best;
		bool first = !call.Account.Results.TryGetValue(start.Key, out best);
		List<int> record = new List<int>();
		if (first)
		{
			record.Add(start.TournamentId >= 0 ? 2 : 1);
		}
		else if (score > best)
		{
			record.Add(0);
		}
		if (first || score > best)
		{
			call.Account.Results[start.Key] = score;
			ghosts[(call.Account.Id, start.Key)] = round;
		}
		call.Set("Rank", 1 + Accounts.Count(a => a.Results.ContainsKey(start.Key) && a.Results[start.Key] > call.Account.Results[start.Key]));
		call.Set("Points", score / 1000);
		call.Set("Bonus", first || score <= best ? 0 : (score - best) / 1000);
		call.Set("TotalCredit", call.Account.Results.Values.Sum() / 1000);
		call.Set("Record", record.Select(r => new XElement("item", r)));
		call.Set("Qualified", tournament != null && !wasQualified && Qualified(call.Account, tournament));
	}

	/// <summary>The best result of every player (international) or of the caller's edition (national): the top rows, the caller in the last row when lower.</summary>
	[Command("racesetup")]
	private void RaceSetup(Call call)
	{
		int key = RaceKey(call);
		int rows = call.Int("Rows");
		List<Account> ranked = Accounts.Where(a => a.Results.ContainsKey(key)).OrderByDescending(a => a.Results[key]).ToList();
		call.Set("InternationalEntries", Ranking(ranked, call.Account, key, rows));
		call.Set("NationalEntries", Ranking(ranked.Where(a => call.Account == null || a.Edition == call.Account.Edition).ToList(), call.Account, key, rows));
	}

	private static IEnumerable<XElement> Ranking(List<Account> ranked, Account caller, int key, int rows)
	{
		List<Account> shown = ranked.Take(rows).ToList();
		int own = ranked.IndexOf(caller);
		if (own >= rows && rows > 0)
		{
			shown[rows - 1] = caller;
		}
		return shown.Select(a => new XElement("item", new XElement("KX", a.Nickname), new XElement("KV", a.Edition), new XElement("Kv", a.Results[key]),
			new XElement("KY", ranked.IndexOf(a) + 1), new XElement("Kx", (ranked.IndexOf(a) + 1) * 100 / ranked.Count)));
	}

	/// <summary>The best submitted round of the named player; no GhostData when there is none.</summary>
	[Command("ghostload")]
	private void GhostLoad(Call call)
	{
		int key = RaceKey(call);
		Account player = Accounts.Find(a => a.Nickname == call["Nickname"]);
		string round;
		if (player != null && ghosts.TryGetValue((player.Id, key), out round) && round != null)
		{
			call.Set("GhostData", round);
		}
	}
}
}
