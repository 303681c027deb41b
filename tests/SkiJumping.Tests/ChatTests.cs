/*
 * Drives the chat overlay end to end: each test gets a fresh game server stub, a chat server on a
 * local port whose address is written into the edition settings, and a started TestGame. Friends
 * are raw TCP peers, and a background thread for each one gathers every line it receives under a
 * lock on its list. The helpers build on each other: Unlinked registers the chat user anna and
 * logs the game into a new account, Link types the GA password, and Anna runs both. The tests wait
 * on game.Until for roster, message, presence and connection changes caused by clicks and typed
 * text. The Parser_ tests skip the network and hand protocol lines straight to
 * MessageParser.Dispatch. Dispose closes the peers first, then the chat server, then the game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using App.Chat;
using B;
using C;
using Servers;
using UnityEngine;
using Xunit;

namespace SkiJumping.Tests
{
/// <summary>
/// The chat overlay against the chat server stand-in: the game is one client (its chat user signed in by a
/// GA line client), the friends are raw line clients speaking the protocol through MessageParser's builders.
/// </summary>
public sealed class ChatTests : IDisposable
{
	/// <summary>
	/// Created before the chat server, whose constructor takes it.
	/// </summary>
	private readonly GameServer gameServer = new GameServer();
	private readonly ChatServer chat;
	private readonly TestGame game;
	private readonly List<Line> peers = new List<Line>();

	public ChatTests()
	{
		chat = new ChatServer(gameServer);
		// The game is pointed at this chat server's port before it is started below.
		ConfigApp.Get<XmlAppSectionEditions>().ChatServer = "127.0.0.1:" + chat.Port;
		game = TestGame.Started(server: gameServer);
	}

	public void Dispose()
	{
		peers.ForEach(p => p.Client.Close());
		chat.Dispose();
		game.Dispose();
	}

	private sealed class Line
	{
		public TcpClient Client;
		public StreamWriter Writer;
		/// <summary>
		/// Written by the peer's reader thread and read by the test thread, so access is locked on
		/// the list itself.
		/// </summary>
		public readonly List<string> Lines = new List<string>();

		public void Send(string line)
		{
			// The protocol is newline-terminated, and Flush pushes each line out at once.
			Writer.Write(line + "\n");
			Writer.Flush();
		}

		/// <summary>
		/// Matches on the start of a line, so an expected line can leave off its trailing fields.
		/// </summary>
		public bool Got(string start)
		{
			lock (Lines)
			{
				return Lines.Exists(l => l.StartsWith(start));
			}
		}
	}

	private ChatManager Manager
	{
		get { return State.GetState<ChatManager>(); }
	}

	/// <summary>A GA line client: registers the user and signs in.</summary>
	private Line Peer(string name, string display)
	{
		Line peer = new Line { Client = new TcpClient("127.0.0.1", chat.Port) };
		peer.Writer = new StreamWriter(peer.Client.GetStream());
		StreamReader reader = new StreamReader(peer.Client.GetStream());
		// Reads until the stream ends; any exception, such as the socket being closed in Dispose,
		// simply ends the thread.
		new Thread(() =>
		{
			try
			{
				for (string line; (line = reader.ReadLine()) != null;)
				{
					lock (peer.Lines)
					{
						peer.Lines.Add(line);
					}
				}
			}
			catch (Exception)
			{
			}
		}) { IsBackground = true }.Start();
		peers.Add(peer);
		// The e-mail address and the GA password are derived from the name, and the password hash
		// uses the suffix "-pw".
		peer.Send(MessageParser.BuildRegRegister(name, display, name + "@example.org", false, true, DebugLog.HashPassword(name + "-pw")));
		peer.Send(MessageParser.BuildLoginUser(name, DebugLog.HashPassword(name + "-pw")));
		// Returns only after the server has confirmed the login.
		game.Until(() => peer.Lines.Any(l => l.StartsWith("userLoggedIn")));
		return peer;
	}

	/// <summary>Logs the game in with a new account, as the login screen's command dialog does.</summary>
	private void LogIn(string nickname)
	{
		// The game password uses the suffix "-game", unlike the GA password with "-pw";
		// associating the account later needs the GA one.
		string hash = DebugLog.HashPassword(nickname + "-game");
		// The accounts list is changed under the server's own lock, and the next id is one more
		// than the current count.
		lock (gameServer.Lock)
		{
			gameServer.Accounts.Add(new Account { Id = gameServer.Accounts.Count + 1, Nickname = nickname, Password = hash, Edition = "Facebook" });
		}
		CommandDialog dialog = State.GetState<CommandDialog>();
		dialog.AddLogin(nickname, hash);
		State.GetState<SkiJumping.FacebookStartup>().AddChild(dialog);
		// Waits until the login dialog has closed, then marks the selected profile as online.
		game.Until(() => !dialog.IsVisible());
		State.GetState<ProfileState>().SelectProfile(nickname, hash).IsOnline = true;
	}

	/// <summary>The game's user anna, logged in to the game but not yet associated, with the chat panel open.</summary>
	private Line Unlinked()
	{
		Line anna = Peer("anna", "Anna Alm");
		LogIn("anna");
		// Waits until the login screen reports the game account as not yet linked to a GA user.
		game.Until(() => State.GetState<LoginScreen>().CurrentStatus == LoginScreen.Status.NOT_ASSOCIATED);
		game.Click("Chat");
		game.Frames(30);
		return anna;
	}

	/// <summary>Associates with the GA password.</summary>
	private void Link()
	{
		game.Type(State.GetState<LoginScreen>().TextInput, "anna-pw");
		game.Click("Link");
		// The contacts panel appearing marks a successful link.
		game.Until(() => State.GetState<ContactsPanel>().IsVisible());
	}

	/// <summary>The game's user anna, associated and in the roster screen, with the chat panel open.</summary>
	private Line Anna()
	{
		Line anna = Unlinked();
		Link();
		return anna;
	}

	private void Befriend(Line anna, Line other, string name)
	{
		// The other user asks to befriend anna, and the game sees the request arrive.
		other.Send(MessageParser.BuildAdd("anna"));
		game.Until(() => Manager.Friends.Any(f => f.Username == name));
		// The request is approved from anna's raw peer connection, not through the game's
		// interface.
		anna.Send(MessageParser.BuildApprove(name));
		game.Until(() => Manager.Friends.Any(f => f.Username == name && f.Subscription == ChatManager.SubscriptionStatus.IS_FRIEND));
	}

	[Fact]
	public void AssociationWantsTheGaPassword()
	{
		Unlinked();
		Assert.True(game.Shows("Your game account is not linked to a GA user yet. Enter the GA password of anna to link it."));
		game.Type(State.GetState<LoginScreen>().TextInput, "wrong");
		game.Click("Link");
		// A wrong password leaves the account unlinked and asks again; the correct one still links
		// it afterwards.
		game.Until(() => game.Shows("Wrong password for anna. Please try again."));
		Link();
		Assert.Equal(ChatManager.AuthStatus.AUTH_SUCCESS, Manager.Authentication);
		Assert.True(game.Shows("Anna Alm"));
	}

	[Fact]
	public void RosterInCompareOrderAndOfflineAvatarFades()
	{
		Line anna = Anna();
		Line carl = Peer("carl", "Carl");
		Befriend(anna, carl, "carl");
		Line bob = Peer("bob", "Bob");
		Befriend(anna, bob, "bob");
		carl.Send(MessageParser.BuildLogout());
		Peer("dave", "Dave").Send(MessageParser.BuildAdd("anna"));
		// One pixel, alpha byte 127 read as 1.
		bob.Send("setAvatar 8 AAAAfw==");
		game.Until(() => Manager.Friends.Count == 3 && Manager.Friends.Last().Presence == ChatManager.PresenceType.PT_OFFLINE && Manager.Friends[0].Avatar.Picture != null);
		// Expected order: online friend bob, then dave's open request, then carl, who has gone
		// offline.
		Assert.Equal(new[] { "bob", "dave", "carl" }, Manager.Friends.Select(f => f.Username));
		List<string> drawn = Engine.Drawn.Select(e => e.Text).ToList();
		// The roster is drawn in the same order as Friends.
		Assert.True(drawn.IndexOf("Bob") < drawn.IndexOf("Dave") && drawn.IndexOf("Dave") < drawn.IndexOf("Carl"));
		Assert.True(game.Shows("Wants to be your friend") && game.Shows("Offline"));
		Texture2D picture = Manager.Friends[0].Avatar.Picture;
		Assert.Equal(1f, picture.GetPixels()[0].a, 3);
		bob.Send(MessageParser.BuildLogout());
		game.Until(() => Manager.Friends.Single(f => f.Username == "bob").Presence == ChatManager.PresenceType.PT_OFFLINE);
		// When bob goes offline, the alpha of the same texture drops to 0.3 (compared to 3
		// decimals), and it returns to 1 when he logs back in.
		Assert.Equal(0.3f, picture.GetPixels()[0].a, 3);
		bob.Send(MessageParser.BuildLoginUser("bob", DebugLog.HashPassword("bob-pw")));
		// Logging back in moves bob to the top again.
		game.Until(() => Manager.Friends[0].Username == "bob");
		Assert.Equal(1f, picture.GetPixels()[0].a, 3);
	}

	[Fact]
	public void ApproveDeclineAndRemoveContacts()
	{
		Line anna = Anna();
		Line bob = Peer("bob", "Bob");
		bob.Send(MessageParser.BuildAdd("anna"));
		game.Until(() => game.Shows("Accept"));
		game.Click("Accept");
		// Accept, Decline and Remove each send the requester a different entryUpdated line,
		// checked up to its final fields.
		game.Until(() => bob.Got("entryUpdated 4 anna 8 Anna Alm 4 1 ") && Manager.Friends.Single().Subscription == ChatManager.SubscriptionStatus.IS_FRIEND);
		Line carl = Peer("carl", "Carl");
		carl.Send(MessageParser.BuildAdd("anna"));
		game.Until(() => game.Shows("Decline"));
		game.Click("Decline");
		game.Until(() => carl.Got("entryUpdated 4 anna 8 Anna Alm 2 0 "));
		// The declined request drops out, leaving only bob.
		game.Until(() => Manager.Friends.Count == 1);
		game.Click("Remove");
		game.Until(() => bob.Got("entryUpdated 4 anna 8 Anna Alm 3 0 "));
		game.Until(() => Manager.Friends.Count == 0);
	}

	[Fact]
	public void MessagesArriveWithTimeAndOldestAreDropped()
	{
		Line anna = Anna();
		Line bob = Peer("bob", "Bob");
		Befriend(anna, bob, "bob");
		Line carl = Peer("carl", "Carl");
		Befriend(anna, carl, "carl");
		Assert.Equal("bob", Manager.Friends[0].Username);
		carl.Send(MessageParser.BuildSendMessage("anna", "hi  anna"));
		// A new message moves its sender to the top of the roster.
		game.Until(() => Manager.Friends[0].Username == "carl");
		App.Chat.Contact.ContactTag tag = Manager.Friends[0].Tags.Single();
		// The message keeps its double space, and its Category holds the arrival time as HH:MM.
		Assert.Equal("hi  anna", tag.Text);
		Assert.Matches("^[0-2][0-9]:[0-5][0-9]$", tag.Category);
		game.Click("Carl *");
		game.Type(State.GetState<ChatPanel>().TextInput, "hello carl");
		game.Click("Send");
		// Strings are sent with a length prefix: "anna" has 4 characters and "hello carl" has 10.
		game.Until(() => carl.Got("message 4 anna 10 hello carl"));
		for (int i = 0; i < App.Chat.Contact.MaxMessages; i++)
		{
			carl.Send(MessageParser.BuildSendMessage("anna", "m" + i));
		}
		game.Until(() => Manager.Friends[0].Tags.Last().Text == "m" + (App.Chat.Contact.MaxMessages - 1));
		List<App.Chat.Contact.ContactTag> tags = Manager.Friends[0].Tags;
		// The two earlier tags plus MaxMessages new ones pass the limit once, and TrimCount of the
		// oldest are dropped; with, say, MaxMessages 50 and TrimCount 10, that leaves 52 - 10 = 42
		// tags.
		Assert.Equal(App.Chat.Contact.MaxMessages + 2 - App.Chat.Contact.TrimCount, tags.Count);
		// Both earlier tags are among those dropped, so the oldest tag left is m(TrimCount - 2);
		// with TrimCount 10 that is m8.
		Assert.Equal("m" + (App.Chat.Contact.TrimCount - 2), tags[0].Text);
	}

	[Fact]
	public void SearchByAFieldListsMatchesToAdd()
	{
		Manager.RequestSendMessage("clar", "All");
		Anna();
		Peer("carl", "Carl Clark");
		Line clara = Peer("clara", "Clara");
		// Waits until the field names for searching have arrived; the null check covers the time
		// before they exist.
		game.Until(() => Manager.GetGroupNames()?.SequenceEqual(new[] { "All", "Username", "Name", "E-mail" }) == true);
		ContactsPanel panel = State.GetState<ContactsPanel>();
		game.Type(panel.TextInputSearch, "clar");
		game.Click("All");
		// Searching "clar" in All is expected to list only clara, and searching Username is
		// expected to list carl.
		game.Click("Find");
		game.Until(() => game.Shows("Clara (clara)"));
		Assert.False(game.Shows("Carl Clark (carl)"));
		game.Click("Username");
		game.Click("Find");
		game.Until(() => game.Shows("Carl Clark (carl)"));
		game.Click("Add");
		// The Add click is expected to reach clara as a new roster entry that names anna.
		game.Until(() => clara.Got("entryAdded 4 anna 8 Anna Alm 0 0 "));
		game.Until(() => game.Shows("Friend request sent"));
	}

	[Fact]
	public void PresenceReachesFriendsRosters()
	{
		Line anna = Anna();
		Line bob = Peer("bob", "Bob");
		Befriend(anna, bob, "bob");
		game.Click(State.GetState<ContactsPanel>().ButtonPresence);
		// Clicking the presence button should reach bob as an entryUpdated line for anna.
		game.Until(() => bob.Got("entryUpdated 4 anna 8 Anna Alm 4 2 "));
		bob.Send(MessageParser.BuildSetPresence((int)ChatManager.PresenceType.PT_AWAY, "on the hill"));
		// bob's away status and its text should show up in anna's roster.
		game.Until(() => game.Shows("on the hill"));
		Assert.Equal(ChatManager.PresenceType.PT_AWAY, Manager.Friends[0].Presence);
	}

	[Fact]
	public void ProfileOfflineLogsOutAndDropClearsRoster()
	{
		Line anna = Anna();
		Befriend(anna, Peer("bob", "Bob"), "bob");
		// Taking the profile offline logs the chat out, empties the roster and resets
		// authentication.
		State.GetState<ProfileState>().GetProfile().IsOnline = false;
		game.Until(() => game.Shows("Log in to the game to use the chat."));
		Assert.Empty(Manager.Friends);
		Assert.Equal(ChatManager.AuthStatus.AUTH_UNDEFINED, Manager.Authentication);
		State.GetState<ProfileState>().GetProfile().IsOnline = true;
		// Going online again logs the chat back in and restores the roster with bob.
		game.Until(() => Manager.Friends.Count == 1);
		chat.Dispose();
		// Once the chat server is shut down, the game reports no connection and clears the roster.
		game.Until(() => game.Shows("No connection to the chat."));
		Assert.Empty(Manager.Friends);
	}

	[Fact]
	public void FocusSwitchesPanelInteractivity()
	{
		// Losing focus disables the Chat button, and getting it back enables the button again.
		Engine.Broadcast("OnApplicationFocus", false);
		game.Frames();
		Assert.False(Engine.Drawn.Single(e => e.Text == "Chat").Enabled);
		Engine.Broadcast("OnApplicationFocus", true);
		game.Frames();
		Assert.True(Engine.Drawn.Single(e => e.Text == "Chat").Enabled);
		Anna();
		game.Click("Settings");
		Engine.Broadcast("OnApplicationFocus", false);
		game.Frames();
		Assert.False(Engine.Drawn.Single(e => e.Text == "Close").Enabled);
		Engine.Broadcast("OnApplicationFocus", true);
		game.Frames();
		Assert.True(Engine.Drawn.Single(e => e.Text == "Close").Enabled);
		// After the checkbox is toggled, getting focus back no longer enables Close.
		game.Click("[ ] Show contacts in game");
		Engine.Broadcast("OnApplicationFocus", false);
		Engine.Broadcast("OnApplicationFocus", true);
		game.Frames();
		Assert.False(Engine.Drawn.Single(e => e.Text == "Close").Enabled);
	}

	private static string Entry(string name, string display)
	{
		// Name and display name are length-prefixed; Entry("bob", "Bob") gives "3 bob 3 Bob 4 1 0
		// 7 0 0  0".
		return name.Length + " " + name + " " + display.Length + " " + display + " 4 1 0  7 0 0  0";
	}

	[Fact]
	public void Parser_BadContactDropsTheWholeRoster()
	{
		MessageParser.Dispatch("fullRoster " + Entry("bob", "Bob"));
		// The third entry in this roster is malformed, so none of it is applied and the roster
		// stays as the first Dispatch left it.
		MessageParser.Dispatch("fullRoster " + Entry("carl", "Carl") + " 3 dan 3 Dan x");
		Assert.Equal("bob", Manager.Friends.Single().Username);
	}

	[Fact]
	public void Parser_LengthPrefixedStringsKeepSpaces()
	{
		MessageParser.Dispatch("fullRoster " + Entry("bob", "Bob  B "));
		// The length prefix counts spaces too: "a b  c d" is 8 characters, and "e " keeps its
		// trailing space.
		MessageParser.Dispatch("message 3 bob 8 a b  c d");
		MessageParser.Dispatch("message 3 bob 2 e ");
		Assert.Equal("Bob  B ", Manager.Friends[0].DisplayName);
		Assert.Equal("a b  c d", Manager.Friends[0].Tags[0].Text);
		Assert.Equal("e ", Manager.Friends[0].Tags[1].Text);
	}

	[Fact]
	public void Parser_EmptyKeysAndBadImagesKeepTheMessage()
	{
		MessageParser.Dispatch("fullRoster 3 bob 3 Bob 4 1 0  7 0 0  1 3 0  4 Busy");
		// A roster entry with these trailing fields gives the group key "3_".
		Assert.Equal(new[] { "3_" }, Manager.Friends.Single().GroupKeys);
		MessageParser.Dispatch("avatarUpdated 3 bob 0 ");
		// Neither the empty image nor the invalid base64 "!!!!" is expected to stop the message;
		// both entries end up with a null avatar.
		MessageParser.Dispatch("gameIcons 3 4 Busy 4 Busy 4 !!!! 7 4 Idle 4 Idle 0 ");
		Assert.Null(Manager.Avatars["3_busy"]);
		Assert.Null(Manager.Avatars["7_idle"]);
	}

	[Fact]
	public void Parser_GameIconsKeysAndMalformedEntry()
	{
		MessageParser.Dispatch("gameIcons 3 4 Busy 9 In a race 8 AAAAAA== 7 4 Idle 4 Idle 8 AAAAAA== x");
		// Keys join the number and the lowercased name, so 3 and "Busy" give "3_busy"; the stray
		// "x" at the end leaves both complete entries in place.
		Assert.Equal("In a race", Manager.StatusMessages["3_busy"]);
		Assert.Equal("Idle", Manager.StatusMessages["7_idle"]);
		Assert.Equal(1, Manager.Avatars["3_busy"].width);
		MessageParser.Dispatch("gameIcons 5 3 Top 3 Top 8 AAAAAA== 6 4 Lost");
		// A new gameIcons message replaces the earlier keys, and its incomplete "6 4 Lost" entry
		// is not added.
		Assert.Equal(new[] { "5_top" }, Manager.StatusMessages.Keys);
	}

	[Fact]
	public void Parser_AuthFailedStatusRange()
	{
		MessageParser.Dispatch("authFailed 5");
		Assert.Equal(ChatManager.AuthStatus.VERSION_ERROR, Manager.Authentication);
		MessageParser.Dispatch("authFailed 6");
		// Codes 6 and -1 leave the status unchanged, and 0 maps to NOT_ASSOCIATED.
		MessageParser.Dispatch("authFailed -1");
		Assert.Equal(ChatManager.AuthStatus.VERSION_ERROR, Manager.Authentication);
		MessageParser.Dispatch("authFailed 0");
		Assert.Equal(ChatManager.AuthStatus.NOT_ASSOCIATED, Manager.Authentication);
	}
}
}
