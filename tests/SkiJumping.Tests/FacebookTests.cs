/*
 * Drives the Facebook edition of the game end to end through TestGame. Each test starts a game
 * against a GameServer whose accounts carry social ids, clicks through the menus, and then checks
 * what the state singletons, the server accounts and the FacebookBridge recorded. The helpers work
 * as a chain: Player builds the accounts, Ranking or Race brings the game to the screen under
 * test, Jump makes a jump, and Row and Names read back what the GUI drew. Plugin answers are faked
 * by sending OnResponse to the AndroidJavaManager object or by broadcasting a ResponseEvent,
 * always after the bridge has been added as a child of the state that should receive them. Every
 * test ends by checking that Engine.Errors is empty.
 */
using System.Linq;
using C;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Race.Base;
using Servers;
using UnityEngine;
using Xunit;

namespace SkiJumping.Tests
{
/// <summary>The Facebook edition; the bridge answers through its editor branch (own id OwnId, app friends 003 and 004).</summary>
public class FacebookTests
{
	/// <summary>
	/// The id the bridge reports for the player. An account with this SocialId is treated as the
	/// player's own, so login skips registration, as
	/// KnownIdLogsStraightInAndSyncsAppearanceAndControls shows.
	/// </summary>
	private const string OwnId = "100000000000001";

	/// <summary>An account bound to a social id, with the same best result in both competitions of the first track.</summary>
	private static Account Player(int id, string nickname, string socialId, int result)
	{
		// Only id, nickname, social id and result vary between test accounts; the password is
		// always "pw" and the edition is always "Facebook".
		Account account = new Account { Id = id, Nickname = nickname, Password = "pw", SocialId = socialId, Edition = "Facebook" };
		// A result of 0 writes nothing, so the account has no entry in either competition.
		if (result > 0)
		{
			// Entry 11 is the competition that MenuTests sees entered by a qualification, and 12
			// is the tournament id seen there.
			account.Results[11] = account.Results[12] = result;
		}
		return account;
	}

	/// <summary>Friends, Log in with Facebook: the friends ranking once its requests are done.</summary>
	private static FacebookRankingState Ranking(TestGame game)
	{
		game.Tracks();
		game.Click("Friends");
		game.Click("Log in with Facebook");
		// The ranking turns enabled before its friend and result requests are answered, so the
		// wait also needs TestGame.Idle. The two extra frames let the GUI draw the rows before Row
		// reads them.
		game.Until(() => State.GetState<FacebookRankingState>().enabled && TestGame.Idle());
		game.Frames(2);
		return State.GetState<FacebookRankingState>();
	}

	private static string Row(FacebookRankingState ranking, string column, int row)
	{
		// Row controls are named by column plus row index; for example, column "LabelName" and row
		// 3 give the id "LabelName3".
		TextControl control = ranking.FindControl().GetControlById<TextControl>(column + row);
		// A hidden control yields null instead of its old text, so empty rows compare as null in
		// the assertions.
		return control.Visible ? control.GetText() : null;
	}

	/// <summary>A qualification on NormalHill as the online FACEBOOK player anna (OwnId), at the start menu.</summary>
	private static TestGame Race(params Account[] friends)
	{
		GameServer server = new GameServer();
		server.Accounts.Add(Player(1, "anna", OwnId, 0));
		server.Accounts.AddRange(friends);
		TestGame game = new TestGame(null, server);
		// The config callback selects anna's profile with OwnId as a Facebook profile and marks it
		// online, so the race runs as a logged-in Facebook player without the login screens.
		game.EnterRace(Magic.Game.Common.User.RaceType.QUALIFYING, config => State.GetState<C.ProfileState>().SelectProfile("anna", OwnId, SocialNetworkType.FACEBOOK).IsOnline = true);
		game.Click("Start");
		return game;
	}

	/// <summary>The given names in the order the GUI drew them.</summary>
	private static string[] Names(params string[] names)
	{
		// Keeps every drawn text that equals one of the given names, in drawn order. A name drawn
		// twice appears twice, and the order of the arguments has no effect on the result.
		return Engine.Drawn.Select(e => e.Text).Where(names.Contains).ToArray();
	}

	/// <summary>A jump as a player makes it, then the first result message after the "Qualified" one, or the result.</summary>
	private static void Jump(TestGame game)
	{
		game.Jump();
		// Waits for whichever comes first, a message dialog or the result screen, with a limit of
		// 1500.
		game.Until(() => State.GetState<MessageDialog>().IsVisible() || State.GetState<RaceResultState>().IsVisible(), 1500);
		game.Frames(2);
		// Only the qualification notice is dismissed here; any other message, such as the post
		// offer, is left open for the test.
		if (game.Shows("Qualified! You can now jump in the tournament."))
		{
			game.Click("OK");
		}
	}

	[Fact]
	public void StartInitialisesTheBridgeBeforeAnyOtherPluginCall()
	{
		using (TestGame game = TestGame.Started())
		{
			// By the time the game has started, the plugin has been called exactly once, with
			// "init".
			Assert.Equal(new[] { "init" }, Engine.AndroidCalls);
			Assert.True(State.GetState<global::c.GameBaseState>() is FacebookStartup);
			// The bridge exists as a singleton but stays closed until a request needs it.
			Assert.False(State.GetState<FacebookBridge>().enabled);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void FacebookLoginRegistersANewIdAfterBackLoggedOutFirst()
	{
		using (TestGame game = TestGame.Started())
		{
			game.Tracks();
			game.Click("Friends");
			// In this edition, Friends without a profile leads to the Facebook login screen.
			Assert.True(State.GetState<FacebookLoginState>().enabled);
			game.Click("Log in with Facebook");
			FacebookRegisterState register = State.GetState<FacebookRegisterState>();
			// An id that no account carries leads to the register screen instead of the ranking.
			game.Until(() => register.enabled && TestGame.Idle());
			Assert.False(State.GetState<FacebookLoginState>().enabled);
			game.Frames(2);
			// Register starts disabled because the nickname field is empty; typing a nickname
			// further down enables it.
			Assert.False(register.ButtonRegister.IsEnabled());

			game.Click("Back");
			// Back logs out through the bridge and returns to the login screen. Nothing has been
			// created on the server.
			Assert.Equal("logout", State.GetState<FacebookBridge>().ResponseArgs[0]);
			Assert.False(register.enabled);
			Assert.True(State.GetState<FacebookLoginState>().enabled);
			Assert.Empty(game.Server.Accounts);

			game.Click("Log in with Facebook");
			game.Until(() => register.enabled && TestGame.Idle());
			game.Type(register.TextInputNickname, "anna");
			game.Frames();
			Assert.True(register.ButtonRegister.IsEnabled());
			game.Click("Register");
			game.Until(() => !register.enabled && TestGame.Idle());
			Account account = game.Server.Accounts.Single();
			// The new account takes the typed nickname, the bridge's own id, and the e-mail string
			// reported by the bridge as its password.
			Assert.Equal(("anna", OwnId, "jane.sample@example.com"), (account.Nickname, account.SocialId, account.Password));
			XmlProfile profile = State.GetState<C.ProfileState>().GetProfile();
			// The local profile switches to Facebook and goes online in the same step.
			Assert.Equal(("anna", OwnId, SocialNetworkType.FACEBOOK), (profile.Player.Nickname, profile.Player.SocialId, profile.Player.SocialNetworkType));
			Assert.True(profile.IsOnline);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void KnownIdLogsStraightInAndSyncsAppearanceAndControls()
	{
		GameServer server = new GameServer();
		Account anna = Player(1, "anna", OwnId, 0);
		// The server stores appearance and controls as serialised XmlDictionary strings under
		// APPEARANCE and CONTROLS.
		XmlDictionary dress = new XmlDictionary { ["DressColor"] = "42" };
		XmlDictionary controls = new XmlDictionary { ["TiltSensitivity"] = "0.7" };
		anna.Properties["APPEARANCE"] = dress.ToString();
		anna.Properties["CONTROLS"] = controls.ToString();
		server.Accounts.Add(anna);
		using (TestGame game = TestGame.Started(null, server))
		{
			Ranking(game);
			// Because an account with OwnId already exists, the game goes straight to the ranking
			// and the register screen never opens.
			Assert.False(State.GetState<FacebookRegisterState>().enabled);
			XmlProfile profile = State.GetState<C.ProfileState>().GetProfile();
			Assert.Equal(("anna", SocialNetworkType.FACEBOOK), (profile.Player.Nickname, profile.Player.SocialNetworkType));
			Assert.True(profile.IsOnline);
			Assert.Equal("42", profile.Settings["DressColor"]);
			Assert.Equal("0.7", profile.Controls["TiltSensitivity"]);
			// Both dictionaries are marked OnlineSaved after being taken from the server, and the
			// single-account check shows that no second account was made.
			Assert.True(profile.Settings.OnlineSaved == true && profile.Controls.OnlineSaved == true);
			Assert.Single(server.Accounts);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void FriendsRankingBindsTheProfileListsFriendsPagesAndInvites()
	{
		GameServer server = new GameServer();
		// dora and carl carry the two app-friend ids. emil and zoe have results but ids outside
		// the friend list, so they must not be shown.
		server.Accounts.Add(Player(1, "dora", "100000000000004", 120500));
		server.Accounts.Add(Player(2, "carl", "100000000000003", 0));
		server.Accounts.Add(Player(3, "emil", "100000000000102", 130000));
		server.Accounts.Add(Player(4, "zoe", "100000000000999", 140000));
		using (TestGame game = TestGame.Started(null, server))
		{
			game.Tracks();
			game.Click("Friends");
			global::c.ProfileState login = State.GetState<global::c.ProfileState>();
			game.Type(login.TextInputNickname, "anna");
			game.Type(login.TextInputPassword, "pw");
			// anna registers with a password, so her profile starts with no social network, as the
			// next assertion confirms.
			game.Click("Register");
			// The confirmation on the way to the ranking is the point where the test gives anna a
			// result, before answering.
			game.Until(() => State.GetState<ConfirmDialogNode>().enabled);
			Assert.Equal(SocialNetworkType.NONE, State.GetState<C.ProfileState>().GetProfile().Player.SocialNetworkType);
			Account anna = server.Accounts.Single(a => a.Nickname == "anna");
			// The result is written under server.Lock, the same lock that guards the server's
			// account data while the game is running.
			lock (server.Lock)
			{
				anna.Results[11] = anna.Results[12] = 100000;
			}
			// Yes binds the Facebook id to the existing account instead of creating a new one;
			// anna.SocialId and the profile both change.
			game.Click("Yes");
			FacebookRankingState ranking = State.GetState<FacebookRankingState>();
			game.Until(() => ranking.enabled && TestGame.Idle());
			game.Frames(2);
			Assert.Equal(OwnId, anna.SocialId);
			XmlProfile profile = State.GetState<C.ProfileState>().GetProfile();
			Assert.Equal(("anna", OwnId, SocialNetworkType.FACEBOOK), (profile.Player.Nickname, profile.Player.SocialId, profile.Player.SocialNetworkType));

			// Ranked app friends and the player, then app friends without a result, then other friends.
			string m = ranking.trackId == -1 ? " m" : "";
			// Results are thousandths shown with two decimals, so 120500 becomes "120.50" and
			// 100000 becomes "100.00". When trackId is -1, " m" is appended.
			Assert.Equal(new[] { "1", "dora", "120.50" + m }, new[] { Row(ranking, "LabelRank", 0), Row(ranking, "LabelName", 0), Row(ranking, "LabelResult", 0) });
			Assert.Equal(new[] { "2", "anna", "100.00" + m }, new[] { Row(ranking, "LabelRank", 1), Row(ranking, "LabelName", 1), Row(ranking, "LabelResult", 1) });
			// The player's own row is drawn bold and the other rows normal.
			Assert.Equal(FontStyle.Bold, ranking.FindControl().GetControlById<Label>("LabelName1").Style.fontStyle);
			Assert.Equal(FontStyle.Normal, ranking.FindControl().GetControlById<Label>("LabelName0").Style.fontStyle);
			// A friend without an account gets a name but no rank and no result.
			Assert.Equal(new[] { null, "Jane Sample", null }, new[] { Row(ranking, "LabelRank", 2), Row(ranking, "LabelName", 2), Row(ranking, "LabelResult", 2) });
			Assert.Equal(new[] { "Jane Sample", "Test01", "Test02" }, new[] { Row(ranking, "LabelName", 3), Row(ranking, "LabelName", 4), Row(ranking, "LabelName", 5) });
			// Row 1 is the player, who gets no invite button; the friend in row 2 does.
			Assert.False(ranking.FindControl().GetControlById<Button>("ButtonInvite1").Visible);
			Assert.True(ranking.FindControl().GetControlById<Button>("ButtonInvite2").Visible);
			// Accounts outside the friend list are not shown, and neither is carl, the app friend
			// without a result.
			Assert.False(game.Shows("emil") || game.Shows("zoe") || game.Shows("carl"));

			// At the top Up is disabled. After two pages down, the list ends with two named rows
			// and an empty third, Down is disabled, and the empty row has no invite button.
			Assert.False(ranking.ButtonPageUp.IsEnabled());
			game.Click("Down");
			game.Click("Down");
			Assert.Equal(new[] { "Test09", "Test10", null }, new[] { Row(ranking, "LabelName", 0), Row(ranking, "LabelName", 1), Row(ranking, "LabelName", 2) });
			Assert.False(ranking.ButtonPageDown.IsEnabled());
			Assert.False(ranking.FindControl().GetControlById<Button>("ButtonInvite2").Visible);
			game.Click("Up");
			game.Click("Up");
			Assert.Equal("dora", Row(ranking, "LabelName", 0));

			// Inviting first asks for confirmation naming the friend. Yes then calls recommendApp
			// through the bridge and closes the dialog.
			game.Click(ranking.FindControl().GetControlById<Button>("ButtonInvite2"));
			Assert.Equal("Invite Jane Sample to jump with you?", State.GetState<ConfirmDialogNode>().Text.GetText());
			game.Click("Yes");
			Assert.Equal("recommendApp", State.GetState<FacebookBridge>().ResponseArgs[0]);
			Assert.False(State.GetState<ConfirmDialogNode>().enabled);

			// The plugin's answer when no friend uses the app: the player alone is ranked, the friends stay invitable.
			ranking.AddChild(State.GetState<FacebookBridge>());
			// Unity's SendMessage calls OnResponse on the object's components. A getAppFriends
			// reply with no ids leaves the player ranked alone at 1, and the next row keeps an
			// invite button.
			GameObject.Find("AndroidJavaManager").SendMessage("OnResponse", "getAppFriends");
			game.Until(() => TestGame.Idle() && Row(ranking, "LabelName", 0) == "anna");
			Assert.Equal("1", Row(ranking, "LabelRank", 0));
			Assert.True(ranking.FindControl().GetControlById<Button>("ButtonInvite1").Visible);

			// Back from the ranking returns to the main menu.
			game.Click("Back");
			Assert.False(ranking.enabled);
			Assert.True(State.GetState<global::c.MainMenuState>().enabled);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void ResultFriendsTabRanksThePlayerAmongFriends()
	{
		// dora at 250000 and carl at 1000 are app friends on either side of the player's jump. zoe
		// has a high result but an id outside the friends.
		using (TestGame game = Race(Player(2, "dora", "100000000000004", 250000), Player(3, "carl", "100000000000003", 1000), Player(4, "zoe", "100000000000999", 240000)))
		{
			Jump(game);
			game.Click("OK");
			// In this edition the result state is a FacebookFriendsMenu, with a Facebook tab
			// beside an international one.
			FacebookFriendsMenu result = (FacebookFriendsMenu)State.GetState<RaceResultState>();
			game.Until(() => result.IsVisible());
			Assert.True(result.CanvasFacebook.Visible);
			game.Click("Friends");
			game.Until(() => TestGame.Idle() && game.Shows("carl"));
			// Rows follow the result, so the player sits between dora and carl.
			Assert.Equal(new[] { "dora", "anna", "carl" }, Names("dora", "anna", "carl"));
			Assert.False(game.Shows("zoe"));
			// The selected marker moves from the international tab to the Facebook tab.
			Assert.True(result.CanvasFacebook.GetControlById<Image>("ImageSelected").Visible);
			Assert.False(result.CanvasInternational.GetControlById<Image>("ImageSelected").Visible);
			// The plugin's answer when no friend uses the app ranks the player alone.
			result.AddChild(State.GetState<FacebookBridge>());
			ControlNode.Broadcast(new ControlNode.ResponseEvent { Reply = "getAppFriends" }, true);
			// The wait ends once dora is gone, which means the empty reply has been processed.
			game.Until(() => TestGame.Idle() && !game.Shows("dora"));
			Assert.Equal(new[] { "anna" }, Names("dora", "anna", "carl"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void FriendsTabKeepsNineRowsAroundThePlayerAndIsFetchedAgainAfterARestart()
	{
		// Twelve friends, f0 to f11, with results from 500000 down to 489000 in steps of 1000 and
		// social ids "20000" to "200011". "low" has 1000, so in the shown list the player ends up
		// between f11 and low.
		Account[] friends = Enumerable.Range(0, 12).Select(i => Player(10 + i, "f" + i, "2000" + i, 500000 - i * 1000)).ToArray();
		using (TestGame game = Race(friends.Concat(new[] { Player(30, "low", "3000", 1000) }).ToArray()))
		{
			Jump(game);
			game.Click("OK");
			FacebookFriendsMenu result = (FacebookFriendsMenu)State.GetState<RaceResultState>();
			game.Until(() => result.IsVisible());
			// The plugin's answer with more app friends, as the device raises it.
			result.AddChild(State.GetState<FacebookBridge>());
			// The reply lists "3000" and all twelve ids, giving 13 ranked friends plus the player.
			ControlNode.Broadcast(new ControlNode.ResponseEvent { Reply = "getAppFriends;3000;" + string.Join(";", friends.Select(f => f.SocialId)) }, true);
			game.Until(() => TestGame.Idle() && game.Shows("low"));
			string[] all = friends.Select(f => f.Nickname).Concat(new[] { "anna", "low" }).ToArray();
			// Only nine rows are drawn: the seven friends just above the player, the player, and
			// low below. That leaves f0 to f4 out.
			Assert.Equal(new[] { "f5", "f6", "f7", "f8", "f9", "f10", "f11", "anna", "low" }, Names(all));

			game.Click("Restart");
			game.Until(() => State.GetState<RaceStartMenuState>().IsVisible() && game.Shows("Start"));
			game.Click("Start");
			Jump(game);
			// After the second jump a message may or may not be up, so OK is clicked only when one
			// shows.
			if (State.GetState<MessageDialog>().IsVisible())
			{
				game.Click("OK");
			}
			game.Until(() => result.IsVisible());
			game.Click("Friends");
			// Now the editor's answer: none of the app friends has an account.
			game.Until(() => TestGame.Idle() && game.Shows("anna"));
			// The fourteen rows from before the restart are gone, so the Friends tab asked the
			// bridge again instead of reusing its list.
			Assert.Equal(new[] { "anna" }, Names(all));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void FirstQualificationJumpOffersPostAndConfirmingPosts()
	{
		using (TestGame game = Race())
		{
			Jump(game);
			RacePostState message = State.GetState<RacePostState>();
			// The first qualification jump brings the post message, with its post canvas visible
			// and its own OK button hidden.
			Assert.True(message.CanvasPost.Visible && !message.ButtonOk.Visible);
			Assert.True(game.Shows("Post") && game.Shows("OK"));
			game.Click("Post");
			// Post asks for confirmation using the track's display name, and the text to post is
			// already set on the message.
			Assert.Equal("Tell your friends about your first qualification jump on Normal Hill?", State.GetState<ConfirmDialogNode>().Text.GetText());
			Assert.Equal("My first qualification jump on Normal Hill!", message.PostMessage);
			game.Click("Yes");
			// Confirming calls post through the bridge and closes the message; the result screen
			// then follows.
			Assert.Equal("post", State.GetState<FacebookBridge>().ResponseArgs[0]);
			Assert.False(message.IsVisible());
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void DecliningThePostClosesTheMessageWithoutPosting()
	{
		using (TestGame game = Race())
		{
			Jump(game);
			game.Click("Post");
			game.Click("No");
			Assert.False(State.GetState<RacePostState>().IsVisible());
			// ResponseArgs is still null, so declining never reached the bridge.
			Assert.Null(State.GetState<FacebookBridge>().ResponseArgs);
			game.Until(() => State.GetState<RaceResultState>().IsVisible());
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void BridgeErrorShowsTheFacebookErrorAndClosesWithIt()
	{
		GameServer server = new GameServer();
		server.Accounts.Add(Player(1, "anna", OwnId, 0));
		using (TestGame game = TestGame.Started(null, server))
		{
			FacebookRankingState ranking = Ranking(game);
			FacebookBridge bridge = State.GetState<FacebookBridge>();
			// The bridge is opened under the ranking so that closing it after the error returns
			// there.
			ranking.AddChild(bridge);
			// The plugin's answer, delivered by the engine to the object it names.
			GameObject.Find("AndroidJavaManager").SendMessage("OnResponse", "general;error");
			game.Frames(2);
			// The error text is the localised AndroidJavaManager.FbError, and the bridge stays
			// open while it is shown.
			Assert.True(game.Shows(B.Localizer.Get("AndroidJavaManager.FbError")));
			Assert.True(bridge.enabled);
			// OK closes the message and the bridge together, and the ranking stays open.
			game.Click("OK");
			Assert.False(bridge.enabled);
			Assert.False(State.GetState<MessageDialog>().enabled);
			Assert.True(ranking.enabled);
			Assert.Empty(Engine.Errors);
		}
	}
}
}
