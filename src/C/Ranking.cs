/*
 * Holds FriendEntry; Kx starts at -1, the other fields at their defaults.
 */
namespace C
{
public class Ranking
{
	public class FriendEntry
	{
		public string KW;

		public string KX;

		public int Kv;

		public string KV;

		public int KY;

		public int Kx = -1;
	}
}
}
