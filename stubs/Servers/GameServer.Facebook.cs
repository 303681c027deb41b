// Stand-in for the game server's Facebook side: the friends ranking, computed from the submitted results of
// the accounts bound to the sent social ids (the own id first). Login, registration and binding by social id
// are the account handlers of GameServer.Menus.cs.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Servers
{
public partial class GameServer
{
	/// <summary>Friends with a result for a competition, or for a track and weather, best first.</summary>
	[Command("getfriendsranking")]
	private void GetFriendsRanking(Call call)
	{
		if (call.Account == null)
		{
			call.Refuse();
			return;
		}
		int key = RaceKey(call.Int("TrackId", -1), call.Int("Weather"), call.Int("CompetitionId", -1));
		HashSet<string> ids = new HashSet<string>(call.Request.Element("Ids")?.Elements("item").Select(i => i.Value) ?? Enumerable.Empty<string>());
		List<Account> ranked = Accounts.Where(a => !string.IsNullOrEmpty(a.SocialId) && ids.Contains(a.SocialId) && a.Results.ContainsKey(key))
			.OrderByDescending(a => a.Results[key]).ToList();
		call.Set("Lt", ranked.Select((a, i) => new XElement("item", new XElement("KW", a.SocialId), new XElement("KX", a.Nickname),
			new XElement("Kv", a.Results[key]), new XElement("KV", a.Edition), new XElement("KY", i + 1), new XElement("Kx", (i + 1) * 100 / ranked.Count))));
	}
}
}
