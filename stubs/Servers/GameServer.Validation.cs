// Stand-in for the game server's check of submitted jumps: every submitted round is kept unchecked
// until a validator login replays it and sends its verdict.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Servers
{
/// <summary>A submitted round: its record id is its position in StoredJumps plus one.</summary>
public sealed class StoredJump
{
	public int TrackId = -1;
	public int Weather;
	public int TournamentId = -1;
	/// <summary>Final score (tournament) or distance, in thousandths, as submitted.</summary>
	public int Score;
	public int Credit;
	/// <summary>The serialised round (base64).</summary>
	public string Round;
	/// <summary>0 unchecked, 2 valid, -1 invalid.</summary>
	public int Status;
}

public partial class GameServer
{
	public readonly List<StoredJump> StoredJumps = new List<StoredJump>();

	/// <summary>The unchecked rounds of a tournament, or of a track and weather, from index From on.</summary>
	[Command("getuncheckedgames")]
	void GetUncheckedGames(Call call)
	{
		if (call.Account == null)
		{
			call.Refuse();
			return;
		}
		int tournament = call.Int("TournamentId", -1);
		XElement list = new XElement("kN");
		for (int i = call.Int("From"); i < StoredJumps.Count; i++)
		{
			StoredJump jump = StoredJumps[i];
			bool match = tournament >= 0 ? jump.TournamentId == tournament : jump.TournamentId < 0 && jump.TrackId == call.Int("TrackId") && jump.Weather == call.Int("Weather");
			if (match && jump.Status == 0)
			{
				list.Add(new XElement("item", new XElement("kO", jump.Score), new XElement("kq", i), new XElement("kp", i + 1), new XElement("kn", jump.Credit), new XElement("kQ", jump.Round ?? "")));
			}
		}
		call.Reply.Add(list);
	}

	/// <summary>Records a validator's verdict on the round with record id Game.</summary>
	[Command("setcheckedgame")]
	void SetCheckedGame(Call call)
	{
		int index = call.Int("Game") - 1;
		int status = call.Int("Status");
		if (call.Account == null || index < 0 || index >= StoredJumps.Count || StoredJumps[index].Credit != call.Int("Credit") || (status != 2 && status != -1))
		{
			call.Refuse();
			return;
		}
		StoredJumps[index].Status = status;
	}
}
}
