// Stand-in for the game server's account and competition side: registration and login by nickname and
// password hash (or social id) with sessions, stored profile properties, the competition calendar with
// its activation dates, competition ranks, qualification/tournament entry and the connection check.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Servers
{
/// <summary>One competition of the calendar: a track's qualifier or its tournament.</summary>
public sealed class Competition
{
	public int Id;
	public int TrackId;
	public bool IsQualifier;
	public DateTime Start;
	public DateTime End;
	public int Threshold;
	public int Weather = 3;
}

public partial class GameServer
{
	/// <summary>The calendar; the default one is laid out around the time the server starts.</summary>
	public readonly List<Competition> Calendar = new List<Competition>();

	private void DefaultCalendar()
	{
		DateTime now = DateTime.UtcNow;
		Calendar.Add(new Competition { Id = 11, TrackId = 1, IsQualifier = true, Start = now.AddDays(-2), End = now.AddDays(5), Threshold = 80000 });
		Calendar.Add(new Competition { Id = 12, TrackId = 1, Start = now.AddHours(-1), End = now.AddDays(1), Threshold = 80000, Weather = 1 });
		Calendar.Add(new Competition { Id = 21, TrackId = 2, IsQualifier = true, Start = now.AddHours(3), End = now.AddDays(7), Threshold = 110000 });
		Calendar.Add(new Competition { Id = 22, TrackId = 2, Start = now.AddDays(3), End = now.AddDays(4), Threshold = 110000 });
	}

	private static string Time(DateTime utc)
	{
		return utc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
	}

	private static void Fail(Call call, string message)
	{
		call.Status = "error";
		call.Set("Message", message);
	}

	[Command("ping")]
	private void Ping(Call call)
	{
	}

	[Command("register")]
	private void Register(Call call)
	{
		string nickname = call["kz"];
		if (string.IsNullOrEmpty(nickname) || Accounts.Any(a => string.Equals(a.Nickname, nickname, StringComparison.OrdinalIgnoreCase)))
		{
			Fail(call, "The nickname " + nickname + " is already taken.");
			return;
		}
		Accounts.Add(new Account { Id = Accounts.Count + 1, Nickname = nickname, Password = call["kV"], SocialId = call["kW"], Edition = call["ku"], Language = call["ky"] });
	}

	[Command("login")]
	private void Login(Call call)
	{
		string socialId = call["SocialId"];
		Account account;
		if (!string.IsNullOrEmpty(socialId))
		{
			account = Accounts.Find(a => a.SocialId == socialId);
			if (account == null)
			{
				call.Refuse();
				return;
			}
		}
		else
		{
			account = Accounts.Find(a => string.Equals(a.Nickname, call["Nickname"], StringComparison.OrdinalIgnoreCase));
			if (account == null || account.Password != call["Password"])
			{
				Fail(call, account == null ? "There is no player " + call["Nickname"] + "." : "Wrong password.");
				return;
			}
		}
		account.Language = call["Language"] ?? account.Language;
		string key = Guid.NewGuid().ToString("N");
		Sessions[key] = account;
		call.Set("Session", new object[] { new XElement("QJ", account.Nickname), new XElement("Qn", account.SocialId ?? ""), new XElement("Qj", account.Password), new XElement("QP", account.Language), new XElement("Key", key) });
	}

	[Command("sociallogin")]
	private void SocialLogin(Call call)
	{
		if (call.Account == null)
		{
			call.Refuse();
			return;
		}
		call.Account.SocialId = call["SocialId"];
		call.Set("SocialId", call.Account.SocialId);
	}

	[Command("setproperty")]
	private void SetProperty(Call call)
	{
		if (call.Account == null || string.IsNullOrEmpty(call["Key"]))
		{
			call.Refuse();
			return;
		}
		call.Account.Properties[call["Key"]] = call["Xml"];
	}

	[Command("getproperties")]
	private void GetProperties(Call call)
	{
		if (call.Account == null)
		{
			call.Refuse();
			return;
		}
		call.Set("kC", call.Account.Properties.Select(p => new XElement("item", new XAttribute("key", p.Key), p.Value)));
	}

	[Command("getCompetitionCalendar")]
	private void GetCalendar(Call call)
	{
		DateTime now = DateTime.UtcNow;
		XElement tracks = new XElement("TrackActivators", Calendar.Select(c => new XElement("Track",
			new XAttribute("Id", c.Id), new XAttribute("TrackId", c.TrackId), new XAttribute("IsQualifier", c.IsQualifier ? "true" : "false"),
			new XAttribute("IsEnabled", now >= c.Start ? "true" : "false"), new XAttribute("StartDate", Time(c.Start)),
			new XAttribute("EndDate", Time(c.End)), new XAttribute("QualificationThreshold", c.Threshold))));
		call.Set("KR", tracks.ToString(SaveOptions.DisableFormatting));
		call.Set("Kq", Time(now));
	}

	private Competition Running(bool qualifier)
	{
		DateTime now = DateTime.UtcNow;
		return Calendar.Find(c => c.IsQualifier == qualifier && c.Start <= now && now < c.End);
	}

	/// <summary>Qualified for a tournament: the best jump in its track's qualifier reaches the threshold.</summary>
	private bool Qualified(Account account, Competition tournament)
	{
		int best;
		return Calendar.Any(c => c.IsQualifier && c.TrackId == tournament.TrackId && account.Results.TryGetValue(c.Id, out best) && best >= tournament.Threshold);
	}

	[Command("getcompetitionranks")]
	private void GetRanks(Call call)
	{
		if (call.Account == null)
		{
			call.Refuse();
			return;
		}
		List<XElement> items = new List<XElement>();
		foreach (Competition c in Calendar.Where(c => !c.IsQualifier))
		{
			int points;
			bool played = call.Account.Results.TryGetValue(c.Id, out points);
			int rank = played ? 1 + Accounts.Count(a => a.Results.ContainsKey(c.Id) && a.Results[c.Id] > points) : 0;
			items.Add(new XElement("item", new XAttribute("key", c.Id), new XElement("kE", Qualified(call.Account, c) ? "true" : "false"), new XElement("kf", played ? points : 0), new XElement("kF", rank)));
		}
		call.Set("kc", items);
	}

	[Command("startqualification")]
	private void StartQualification(Call call)
	{
		Competition qualifier = Running(true);
		if (call.Account == null || qualifier == null)
		{
			Fail(call, "No qualification is running.");
			return;
		}
		if (!call.Account.Entries.Contains(qualifier.Id))
		{
			call.Account.Entries.Add(qualifier.Id);
			call.Set("LM", "Welcome to the qualification! Jump at least " + qualifier.Threshold / 1000 + " m to qualify.");
		}
	}

	[Command("starttournament")]
	private void StartTournament(Call call)
	{
		Competition tournament = Running(false);
		if (call.Account == null || tournament == null)
		{
			Fail(call, "No tournament is running.");
			return;
		}
		bool qualified = Qualified(call.Account, tournament);
		bool first = qualified && !call.Account.Entries.Contains(tournament.Id);
		if (first)
		{
			call.Account.Entries.Add(tournament.Id);
		}
		call.Set("Lm", new object[] { new XElement("LO", tournament.Id), new XElement("LP", qualified ? (first ? "Good luck in the tournament!" : "") : "You are not qualified for this tournament."),
			new XElement("Lr", qualified ? 0 : 1), new XElement("Lo", qualified ? "true" : "false"), new XElement("Ls", tournament.Weather), new XElement("LS", tournament.TrackId) });
	}
}
}
