using System.Linq;
using C;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Servers;
using UnityEngine;
using Xunit;

namespace SkiJumping.Tests
{
/// <summary>The Facebook edition; the bridge answers through its editor branch (own id OwnId, app friends 003 and 004).</summary>
public class FacebookTests
{
	private const string OwnId = "100000000000001";

	private static TestGame Start(GameServer server = null)
	{
		TestGame game = new TestGame(null, server);
		if (game.Shows("OK"))
		{
			game.Click("OK");
		}
		return game;
	}

	private static bool Idle()
	{
		return !State.GetState<CommandDialog>().enabled && !State.GetState<global::c.cB>().enabled;
	}

	/// <summary>Play, accept, Next: the track selection (RankingMenu) once its requests are done.</summary>
	private static void Tracks(TestGame game)
	{
		game.Click("Play");
		game.Click("I accept the competition rules");
		game.Click("Next");
		game.Until(Idle);
	}

	private static void Field(TestGame game, TextInput input, string text)
	{
		Rect r = input.H();
		game.Click(r.x + 5, r.y + 5);
		game.Type(text);
	}

	private static void Click(TestGame game, Control control)
	{
		Rect r = control.H();
		game.Click(r.x + r.width / 2, r.y + r.height / 2);
	}

	/// <summary>An account bound to a social id, with the same best result in both competitions of the first track.</summary>
	private static Account Player(int id, string nickname, string socialId, int result)
	{
		Account account = new Account { Id = id, Nickname = nickname, Password = "pw", SocialId = socialId, Edition = "Facebook" };
		if (result > 0)
		{
			account.Results[11] = account.Results[12] = result;
		}
		return account;
	}

	/// <summary>Friends, Log in with Facebook: the friends ranking once its requests are done.</summary>
	private static FacebookRankingState Ranking(TestGame game)
	{
		Tracks(game);
		game.Click("Friends");
		game.Click("Log in with Facebook");
		game.Until(() => State.GetState<FacebookRankingState>().enabled && Idle());
		game.Frames(2);
		return State.GetState<FacebookRankingState>();
	}

	private static string Row(FacebookRankingState ranking, string column, int row)
	{
		TextControl control = ranking.F().GetControlById<TextControl>(column + row);
		return control.OQ ? control.c() : null;
	}

	[Fact]
	public void StartInitialisesTheBridgeBeforeAnyOtherPluginCall()
	{
		using (TestGame game = Start())
		{
			Assert.Equal(new[] { "init" }, Engine.AndroidCalls);
			Assert.True(State.GetState<global::c.GameBaseState>() is FacebookStartup);
			Assert.False(State.GetState<FacebookBridge>().enabled);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void FacebookLoginRegistersANewIdAfterBackLoggedOutFirst()
	{
		using (TestGame game = Start())
		{
			Tracks(game);
			game.Click("Friends");
			Assert.True(State.GetState<FacebookLoginState>().enabled);
			game.Click("Log in with Facebook");
			FacebookRegisterState register = State.GetState<FacebookRegisterState>();
			game.Until(() => register.enabled && Idle());
			Assert.False(State.GetState<FacebookLoginState>().enabled);
			game.Frames(2);
			Assert.False(register.ButtonRegister.d());

			game.Click("Back");
			Assert.Equal("logout", State.GetState<FacebookBridge>().ResponseArgs[0]);
			Assert.False(register.enabled);
			Assert.True(State.GetState<FacebookLoginState>().enabled);
			Assert.Empty(game.Server.Accounts);

			game.Click("Log in with Facebook");
			game.Until(() => register.enabled && Idle());
			Field(game, register.TextInputNickname, "anna");
			game.Frames();
			Assert.True(register.ButtonRegister.d());
			game.Click("Register");
			game.Until(() => !register.enabled && Idle());
			Account account = game.Server.Accounts.Single();
			Assert.Equal(("anna", OwnId, "jane.sample@example.com"), (account.Nickname, account.SocialId, account.Password));
			XmlProfile profile = State.GetState<C.ProfileState>().B();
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
		XmlDictionary dress = new XmlDictionary { ["DressColor"] = "42" };
		XmlDictionary controls = new XmlDictionary { ["TiltSensitivity"] = "0.7" };
		anna.Properties["APPEARANCE"] = dress.ToString();
		anna.Properties["CONTROLS"] = controls.ToString();
		server.Accounts.Add(anna);
		using (TestGame game = Start(server))
		{
			Ranking(game);
			Assert.False(State.GetState<FacebookRegisterState>().enabled);
			XmlProfile profile = State.GetState<C.ProfileState>().B();
			Assert.Equal(("anna", SocialNetworkType.FACEBOOK), (profile.Player.Nickname, profile.Player.SocialNetworkType));
			Assert.True(profile.IsOnline);
			Assert.Equal("42", profile.Settings["DressColor"]);
			Assert.Equal("0.7", profile.Controls["TiltSensitivity"]);
			Assert.True(profile.Settings.OnlineSaved == true && profile.Controls.OnlineSaved == true);
			Assert.Single(server.Accounts);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void FriendsRankingBindsTheProfileListsFriendsPagesAndInvites()
	{
		GameServer server = new GameServer();
		server.Accounts.Add(Player(1, "dora", "100000000000004", 120500));
		server.Accounts.Add(Player(2, "carl", "100000000000003", 0));
		server.Accounts.Add(Player(3, "emil", "100000000000102", 130000));
		server.Accounts.Add(Player(4, "zoe", "100000000000999", 140000));
		using (TestGame game = Start(server))
		{
			Tracks(game);
			game.Click("Friends");
			global::c.ProfileState login = State.GetState<global::c.ProfileState>();
			Field(game, login.TextInputNickname, "anna");
			Field(game, login.TextInputPassword, "pw");
			game.Click("Register");
			game.Until(() => State.GetState<ConfirmDialogNode>().enabled);
			Assert.Equal(SocialNetworkType.NONE, State.GetState<C.ProfileState>().B().Player.SocialNetworkType);
			Account anna = server.Accounts.Single(a => a.Nickname == "anna");
			lock (server.Lock)
			{
				anna.Results[11] = anna.Results[12] = 100000;
			}
			game.Click("Yes");
			FacebookRankingState ranking = State.GetState<FacebookRankingState>();
			game.Until(() => ranking.enabled && Idle());
			game.Frames(2);
			Assert.Equal(OwnId, anna.SocialId);
			XmlProfile profile = State.GetState<C.ProfileState>().B();
			Assert.Equal(("anna", OwnId, SocialNetworkType.FACEBOOK), (profile.Player.Nickname, profile.Player.SocialId, profile.Player.SocialNetworkType));

			// Ranked app friends and the player, then app friends without a result, then other friends.
			string m = ranking.trackId == -1 ? " m" : "";
			Assert.Equal(new[] { "1", "dora", "120.50" + m }, new[] { Row(ranking, "LabelRank", 0), Row(ranking, "LabelName", 0), Row(ranking, "LabelResult", 0) });
			Assert.Equal(new[] { "2", "anna", "100.00" + m }, new[] { Row(ranking, "LabelRank", 1), Row(ranking, "LabelName", 1), Row(ranking, "LabelResult", 1) });
			Assert.Equal(FontStyle.Bold, ranking.F().GetControlById<Label>("LabelName1").oy.fontStyle);
			Assert.Equal(FontStyle.Normal, ranking.F().GetControlById<Label>("LabelName0").oy.fontStyle);
			Assert.Equal(new[] { null, "Jane Sample", null }, new[] { Row(ranking, "LabelRank", 2), Row(ranking, "LabelName", 2), Row(ranking, "LabelResult", 2) });
			Assert.Equal(new[] { "Jane Sample", "Test01", "Test02" }, new[] { Row(ranking, "LabelName", 3), Row(ranking, "LabelName", 4), Row(ranking, "LabelName", 5) });
			Assert.False(ranking.F().GetControlById<Button>("ButtonInvite1").OQ);
			Assert.True(ranking.F().GetControlById<Button>("ButtonInvite2").OQ);
			Assert.False(game.Shows("emil") || game.Shows("zoe") || game.Shows("carl"));

			Assert.False(ranking.ButtonPageUp.d());
			game.Click("Down");
			game.Click("Down");
			Assert.Equal(new[] { "Test09", "Test10", null }, new[] { Row(ranking, "LabelName", 0), Row(ranking, "LabelName", 1), Row(ranking, "LabelName", 2) });
			Assert.False(ranking.ButtonPageDown.d());
			Assert.False(ranking.F().GetControlById<Button>("ButtonInvite2").OQ);
			game.Click("Up");
			game.Click("Up");
			Assert.Equal("dora", Row(ranking, "LabelName", 0));

			Click(game, ranking.F().GetControlById<Button>("ButtonInvite2"));
			Assert.Equal("Invite Jane Sample to jump with you?", State.GetState<ConfirmDialogNode>().Text.c());
			game.Click("Yes");
			Assert.Equal("recommendApp", State.GetState<FacebookBridge>().ResponseArgs[0]);
			Assert.False(State.GetState<ConfirmDialogNode>().enabled);

			game.Click("Back");
			Assert.False(ranking.enabled);
			Assert.True(State.GetState<global::c.MainMenuState>().enabled);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void BridgeErrorShowsTheFacebookErrorAndClosesWithIt()
	{
		GameServer server = new GameServer();
		server.Accounts.Add(Player(1, "anna", OwnId, 0));
		using (TestGame game = Start(server))
		{
			FacebookRankingState ranking = Ranking(game);
			FacebookBridge bridge = State.GetState<FacebookBridge>();
			ranking.AddChild(bridge);
			// The plugin's answer, as the device raises it.
			ControlNode.a(new ControlNode.ResponseEvent { eE = "general;error" }, true);
			game.Frames(2);
			Assert.True(game.Shows(B.Localizer.a("AndroidJavaManager.FbError")));
			Assert.True(bridge.enabled);
			game.Click("OK");
			Assert.False(bridge.enabled);
			Assert.False(State.GetState<MessageDialog>().enabled);
			Assert.True(ranking.enabled);
			Assert.Empty(Engine.Errors);
		}
	}
}
}
