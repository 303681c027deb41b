// Stand-in for the GA chat service (not the service): TCP lines on loopback, in memory, in the format the
// game's MessageParser builds and reads (strings as "<length> <text>"). It also stands for the GA client of
// the player's machine: a line client signs a user in with loginUser (or registers one with regRegister,
// or sets its picture with setAvatar, which only GA clients send), and a game connection (one that asked
// getVersion and did not sign in itself) acts for the first signed-in client that serves no game yet, until
// that client signs out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
public sealed class ChatUser
{
	public int Id;
	public string Name;
	public string DisplayName;
	public string Email;
	public string PasswordHash;
	public int Presence;
	public string Status = "";
	public string Avatar;
	public int AvatarVersion;
	/// <summary>Subscription of each roster entry as this user sees it (the game's SubscriptionStatus).</summary>
	public readonly Dictionary<ChatUser, int> Roster = new Dictionary<ChatUser, int>();
}

public sealed class ChatServer : IDisposable
{
	private const int Version = 1;
	private const int Requesting = 0, Requested = 1, Declined = 2, Removed = 3, Friend = 4, NoFriend = 5;
	private static readonly string[][] Fields = { new[] { "all", "All" }, new[] { "username", "Username" }, new[] { "name", "Name" }, new[] { "email", "E-mail" } };

	private sealed class Link
	{
		public TcpClient Client;
		public StreamWriter Writer;
		public ChatUser User;
		public bool IsGame;
		public Link Game;
		public Account Account;
	}

	private sealed class Association
	{
		public ChatUser User;
		public string Edition;
	}

	private readonly TcpListener listener;
	private readonly GameServer game;
	private readonly List<Link> links = new List<Link>();
	private readonly Dictionary<Account, Association> associations = new Dictionary<Account, Association>();
	public readonly List<ChatUser> Users = new List<ChatUser>();
	public readonly int Port;

	public ChatServer(GameServer game, int port = 0)
	{
		this.game = game;
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		new Thread(Accept) { IsBackground = true }.Start();
	}

	private void Accept()
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = listener.AcceptTcpClient();
			}
			catch (Exception)
			{
				return;
			}
			Link link = new Link { Client = client, Writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" } };
			lock (links)
			{
				links.Add(link);
			}
			new Thread(() => Serve(link)) { IsBackground = true }.Start();
		}
	}

	private void Serve(Link link)
	{
		try
		{
			StreamReader reader = new StreamReader(link.Client.GetStream(), Encoding.UTF8);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				lock (links)
				{
					if (!Handle(link, new Reader(line)))
					{
						Send(link, "commandError");
					}
				}
			}
		}
		catch (Exception)
		{
		}
		lock (links)
		{
			Drop(link);
		}
	}

	private bool Handle(Link link, Reader r)
	{
		string command = r.Word();
		ChatUser me = link.User;
		if (command == "getVersion")
		{
			link.IsGame = true;
			Send(link, "version " + Version);
			if (link.User == null)
			{
				Pair(link, null);
			}
			return true;
		}
		if (command == "regRegister")
		{
			string name = r.Str(), display = r.Str(), email = r.Str();
			r.Int();
			r.Int();
			string hash = r.Str();
			if (r.Failed || string.IsNullOrEmpty(name) || Find(name) != null)
			{
				return false;
			}
			ChatUser user = new ChatUser { Id = Users.Count + 1, Name = name, DisplayName = string.IsNullOrEmpty(display) ? name : display, Email = email, PasswordHash = hash };
			Users.Add(user);
			Send(link, "regSuccess " + user.Id + " " + S(name));
			return true;
		}
		if (command == "loginUser")
		{
			ChatUser user = Find(r.Str());
			string hash = r.Str();
			if (user == null || user.PasswordHash != hash || me != null)
			{
				Send(link, "loginFailed " + S(user == null ? "unknown user" : me != null ? "already signed in" : "wrong password"));
				return true;
			}
			link.User = user;
			Send(link, "userLoggedIn " + Version + " " + Contact(user, user));
			if (user.Presence == 0)
			{
				SetPresence(user, 1, user.Status);
			}
			if (!link.IsGame)
			{
				Pair(null, link);
			}
			return true;
		}
		if (me == null)
		{
			return false;
		}
		Link app = link.IsGame ? Apps().FirstOrDefault(a => a.Game == link) : link;
		switch (command)
		{
			case "logoutUser":
				SignOut(app);
				return true;
			case "userLoggedOut":
				link.Account = null;
				return true;
			case "auth":
			{
				string nickname = r.Str(), key = r.Str(), edition = r.Str();
				Account account = Session(key);
				Association association;
				int status = account == null || account.Nickname != nickname ? 2 : !associations.TryGetValue(account, out association) ? 0 : association.User != me ? 1 : association.Edition != edition ? 4 : -1;
				return Authenticated(link, account, status);
			}
			case "associate":
			{
				string nickname = r.Str(), key = r.Str(), edition = r.Str(), password = r.Str(), hash = r.Str();
				Account account = Session(key);
				Association association;
				int status = account == null || account.Nickname != nickname || account.Password != password ? 2 : me.PasswordHash != hash ? 3 : associations.TryGetValue(account, out association) && association.User != me ? 1 : -1;
				if (status == -1)
				{
					associations[account] = new Association { User = me, Edition = edition };
				}
				return Authenticated(link, account, status);
			}
			case "getRoster":
				Send(link, "fullRoster" + string.Concat(me.Roster.Select(e => " " + Contact(e.Key, me))));
				foreach (ChatUser friend in me.Roster.Keys.Where(f => f.Avatar != null))
				{
					Send(link, "avatarUpdated " + S(friend.Name) + " " + S(friend.Avatar));
				}
				return true;
			case "getSearchFields":
				SendFields(link);
				return true;
			case "search":
			{
				int field = r.Int();
				string name = r.Str(), text = r.Str() ?? "";
				if (r.Failed || field < 0 || field >= Fields.Length || Fields[field][0] != name)
				{
					return false;
				}
				IEnumerable<ChatUser> found = Users.Where(u => u != me && Values(u, name).Any(v => v != null && v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
				Send(link, "searchResult" + string.Concat(found.Select(u => " " + Contact(u, me))));
				return true;
			}
			case "setPresence":
			{
				int presence = r.Int();
				string text = r.Str() ?? "";
				if (r.Failed || presence < 0 || presence > 2)
				{
					return false;
				}
				SetPresence(me, presence, text);
				return true;
			}
			case "setAvatar":
			{
				string image = r.Str();
				if (r.Failed || image == null)
				{
					return false;
				}
				me.Avatar = image;
				me.AvatarVersion++;
				ToUser(me, "avatarChanged " + S(image));
				foreach (ChatUser other in Users.Where(u => u.Roster.ContainsKey(me)))
				{
					ToUser(other, "avatarUpdated " + S(me.Name) + " " + S(image));
				}
				return true;
			}
			case "sendMessage":
			{
				ChatUser to = Find(r.Str());
				string text = r.Str();
				if (to == null || text == null || Sub(me, to) != Friend)
				{
					return false;
				}
				ToUser(to, "message " + S(me.Name) + " " + S(text));
				return true;
			}
		}
		ChatUser other2 = Find(r.Str());
		if (other2 == null || other2 == me)
		{
			return false;
		}
		int mine = Sub(me, other2), theirs = Sub(other2, me);
		switch (command)
		{
			case "add":
				if (mine == Requesting)
				{
					Relate(me, other2, Friend, Friend);
				}
				else if (mine != Friend)
				{
					Relate(me, other2, Requested, Requesting);
				}
				return true;
			case "approve":
				if (mine != Requesting)
				{
					return false;
				}
				Relate(me, other2, Friend, Friend);
				return true;
			case "decline":
				if (mine != Requesting)
				{
					return false;
				}
				Relate(me, other2, NoFriend, Declined);
				return true;
			case "cancel":
				if (mine != Requested)
				{
					return false;
				}
				Relate(me, other2, NoFriend, NoFriend);
				return true;
			case "remove":
				if (mine == NoFriend)
				{
					return false;
				}
				Relate(me, other2, NoFriend, theirs == NoFriend || theirs == Declined || theirs == Removed ? NoFriend : Removed);
				return true;
		}
		return false;
	}

	private bool Authenticated(Link link, Account account, int status)
	{
		if (status >= 0)
		{
			Send(link, "authFailed " + status);
			return true;
		}
		link.Account = account;
		ChatUser me = link.User;
		Send(link, "authSuccess " + Contact(me, me));
		SendFields(link);
		if (me.Avatar != null)
		{
			Send(link, "avatarChanged " + S(me.Avatar));
		}
		return true;
	}

	private void SendFields(Link link)
	{
		Send(link, "searchFields" + string.Concat(Fields.Select((f, i) => " " + i + " " + S(f[0]) + " " + S(f[1]))));
	}

	private static IEnumerable<string> Values(ChatUser user, string field)
	{
		if (field == "all" || field == "username")
		{
			yield return user.Name;
		}
		if (field == "all" || field == "name")
		{
			yield return user.DisplayName;
		}
		if (field == "all" || field == "email")
		{
			yield return user.Email;
		}
	}

	/// <summary>Sets both sides of a relation (NoFriend takes the entry out of the roster) and tells both users.</summary>
	private void Relate(ChatUser a, ChatUser b, int forA, int forB)
	{
		Entry(a, b, forA);
		Entry(b, a, forB);
	}

	private void Entry(ChatUser owner, ChatUser other, int sub)
	{
		bool had = owner.Roster.ContainsKey(other);
		if (sub == NoFriend)
		{
			owner.Roster.Remove(other);
			if (had)
			{
				ToUser(owner, "entryRemoved " + S(other.Name));
			}
			return;
		}
		owner.Roster[other] = sub;
		ToUser(owner, (had ? "entryUpdated " : "entryAdded ") + Contact(other, owner));
		if (!had && other.Avatar != null)
		{
			ToUser(owner, "avatarUpdated " + S(other.Name) + " " + S(other.Avatar));
		}
	}

	private void SetPresence(ChatUser user, int presence, string text)
	{
		user.Presence = presence;
		user.Status = text;
		ToUser(user, "entryUpdated " + Contact(user, user));
		foreach (ChatUser other in Users.Where(u => u.Roster.ContainsKey(user)))
		{
			ToUser(other, "entryUpdated " + Contact(user, other));
		}
	}

	private static int Sub(ChatUser owner, ChatUser other)
	{
		int sub;
		return owner.Roster.TryGetValue(other, out sub) ? sub : NoFriend;
	}

	/// <summary>A contact as the viewer sees it: presence and status only between friends (and of oneself).</summary>
	private static string Contact(ChatUser user, ChatUser viewer)
	{
		int sub = user == viewer ? Friend : Sub(viewer, user);
		bool visible = sub == Friend;
		return S(user.Name) + " " + S(user.DisplayName) + " " + sub + " " + (visible ? user.Presence : 0) + " " + S(visible ? user.Status : "") + " " + user.Id + " " + user.AvatarVersion + " " + S("") + " 0";
	}

	private static string S(string value)
	{
		return string.IsNullOrEmpty(value) ? "0 " : value.Length + " " + value;
	}

	private ChatUser Find(string name)
	{
		return name == null ? null : Users.Find(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	private Account Session(string key)
	{
		Account account;
		lock (game.Lock)
		{
			return key != null && game.Sessions.TryGetValue(key, out account) ? account : null;
		}
	}

	private IEnumerable<Link> Apps()
	{
		return links.Where(l => !l.IsGame && l.User != null);
	}

	/// <summary>
	/// Pairs a game connection without a user with a signed-in GA client that serves no game: the game
	/// asking getVersion takes the first such client; a client signing in takes the first such game.
	/// </summary>
	private void Pair(Link game, Link app)
	{
		game = game ?? links.FirstOrDefault(l => l.IsGame && l.User == null);
		app = app ?? Apps().FirstOrDefault(a => a.Game == null);
		if (game == null || app == null)
		{
			return;
		}
		app.Game = game;
		game.User = app.User;
		Send(game, "userLoggedIn " + Version + " " + Contact(game.User, game.User));
	}

	private void SignOut(Link app)
	{
		if (app == null || app.User == null)
		{
			return;
		}
		ChatUser user = app.User;
		Send(app, "userLoggedOut");
		app.User = null;
		if (app.Game != null)
		{
			Send(app.Game, "userLoggedOut");
			app.Game.User = null;
			app.Game.Account = null;
			app.Game = null;
		}
		if (!Apps().Any(a => a.User == user))
		{
			SetPresence(user, 0, user.Status);
		}
	}

	private void Drop(Link link)
	{
		if (!link.IsGame)
		{
			SignOut(link);
		}
		else
		{
			foreach (Link app in Apps().Where(a => a.Game == link))
			{
				app.Game = null;
			}
		}
		links.Remove(link);
		link.Client.Close();
	}

	private void ToUser(ChatUser user, string line)
	{
		foreach (Link l in links.Where(l => l.User == user && (!l.IsGame || l.Account != null)))
		{
			Send(l, line);
		}
	}

	private static void Send(Link link, string line)
	{
		try
		{
			link.Writer.WriteLine(line);
		}
		catch (Exception)
		{
		}
	}

	public void Dispose()
	{
		listener.Stop();
		lock (links)
		{
			foreach (Link link in links.ToList())
			{
				link.Client.Close();
			}
		}
	}

	/// <summary>Reads a line's words, ints and length-prefixed strings as MessageParser writes them.</summary>
	private sealed class Reader
	{
		private string rest;
		public bool Failed;

		public Reader(string line)
		{
			rest = line;
		}

		public string Word()
		{
			int space = rest.IndexOf(' ');
			string word = space < 0 ? rest : rest.Substring(0, space);
			rest = space < 0 ? "" : rest.Substring(space + 1);
			return word;
		}

		public int Int()
		{
			int value;
			Failed |= !int.TryParse(Word(), out value);
			return value;
		}

		public string Str()
		{
			int length = Int();
			if (Failed || length < 0 || length > rest.Length)
			{
				Failed = true;
				return null;
			}
			string value = length == 0 ? null : rest.Substring(0, length);
			rest = rest.Substring(length).TrimStart();
			return value;
		}
	}
}
}
