// Stand-in for the game server's ad-data side: takes the DIGA uploads (ad exposure per level and the
// jump records) and keeps them per player or device key.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Servers
{
public partial class GameServer
{
	/// <summary>The uploads per key, each the request as sent.</summary>
	public readonly Dictionary<string, List<XElement>> DigaUploads = new Dictionary<string, List<XElement>>();

	[Command("digaData")]
	private void DigaData(Call call)
	{
		string key = call["Player"] ?? call["Device"];
		if (string.IsNullOrEmpty(key) || call["Player"] != null && call.Account != null && call.Account.Nickname != key)
		{
			call.Refuse();
			return;
		}
		if (!DigaUploads.ContainsKey(key))
		{
			DigaUploads[key] = new List<XElement>();
		}
		DigaUploads[key].Add(new XElement(call.Request));
	}
}
}
