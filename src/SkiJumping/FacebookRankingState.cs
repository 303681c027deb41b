/*
 * Shows a friends leaderboard for a track. On enable it builds rows from numbered layout controls,
 * shows an empty page and asks the bridge for friends. The getFriends reply fills friends and
 * triggers getAppFriends. That reply moves app users into appFriends and sends a FriendsCommand
 * through the CommandDialog. The command result fills rankings and drops ranked app friends. Pages
 * list ranked entries first, then app friends, then other friends with invite buttons. Confirming
 * an invite sends recommendApp with an escaped message object.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;

namespace SkiJumping
{
	public class FacebookRankingState : State
	{
		public Button ButtonBack;
		public Button ButtonPageDown;
		public Button ButtonPageUp;
		/// <summary>
		/// -1 means the track and weather come from the user config, and results get an " m"
		/// suffix.
		/// </summary>
		public int trackId;
		private List<FriendEntry> appFriends;
		private List<FriendEntry> friends;
		private FriendEntry inviteTarget;
		private int page;
		private List<global::C.Ranking.FriendEntry> rankings;
		private List<RankRow> rows;

		public override void OnChildClosed(ControlNode p)
		{
			base.OnChildClosed(p);
			FacebookBridge response = p as FacebookBridge;
			if (response != null && response.ResponseArgs != null)
			{
				global::C.CommandDialog dialog = GetState<global::C.CommandDialog>();
				string[] args = response.ResponseArgs;
				switch (args[0])
				{
					case "getFriends":
						// Entries after the head come in id/name pairs, so the length must be odd;
						// "getFriends;1;A;2;B" adds two friends. Any other shape is ignored and no
						// getAppFriends request follows.
						if (args.Length > 1 && args.Length % 2 == 1)
						{
							for (int i = 1; i < args.Length; i += 2)
							{
								FriendEntry friend = new FriendEntry();
								friend.FriendId = args[i];
								friend.FriendName = args[i + 1];
								friends.Add(friend);
							}
							AddChild<FacebookBridge>();
							GetState<FacebookBridge>().Invoke("getAppFriends");
						}
						break;
					case "getAppFriends":
						// Split always yields at least the head, so a reply with no ids still
						// sends the command with only the player's id.
						if (args.Length > 0)
						{
							for (int i = 1; i < args.Length; i++)
							{
								string id = args[i];
								// Ids that are not in friends are only logged, but they are still
								// sent in ids below.
								FriendEntry friend = friends.FirstOrDefault(f => f.FriendId == id);
								if (friend != null)
								{
									appFriends.Add(friend);
									friends.Remove(friend);
								}
								else
								{
									global::B.DebugLog.Log("Facebook.getAppFriends return non-friend id: " + args[i], null);
								}
							}
							// The whole reply becomes the id list, with the head replaced by the
							// player's social id.
							List<string> ids = args.ToList();
							ids[0] = GetState<global::C.ProfileState>().GetProfile().Player.SocialId;
							if (trackId != -1)
							{
								dialog.AddCommand(new global::C.FriendsCommand(trackId, ids));
							}
							else
							{
								Magic.Game.Common.User.XmlUserConfig config = GetState<global::c.UserConfigState>().GetConfig();
								int track = GetState<global::C.AccountState>().GetTrackIndex(config.TrackName);
								dialog.AddCommand(new global::C.FriendsCommand(track, config.Weather, ids));
							}
							AddChild(dialog);
						}
						break;
				}
				return;
			}

			global::C.CommandDialog commandDialog = p as global::C.CommandDialog;
			if (commandDialog != null && !commandDialog.HasFailed())
			{
				global::C.FriendsCommand command = commandDialog.GetCommand<global::C.FriendsCommand>();
				if (command != null && !command.HasFailed())
				{
					rankings = command.Lt;
					// App friends whose FriendId matches a ranking's KW are removed, so a ranked
					// person is not listed twice.
					appFriends = appFriends.Where(f => !rankings.Any(r => r.KW == f.FriendId)).ToList();
					ShowPage(page);
				}
				return;
			}

			global::C.ConfirmDialogNode confirm = p as global::C.ConfirmDialogNode;
			if (confirm != null && confirm.IsAccepted() && inviteTarget != null)
			{
				// Each value has backslashes doubled first, then apostrophes escaped, so "it's"
				// becomes "it\'s". Doubling first keeps the added escape backslashes from being
				// doubled again.
				string format = "'fbid':'{0}', 'message':'{1}', 'name':'{2}', 'link':'{3}', 'caption':'{4}', 'description':'{5}', 'picture':'{6}'";
				string post = string.Format(format, System.Array.ConvertAll(new object[]
				{
					inviteTarget.FriendId,
					global::B.Localizer.Get("AndroidJavaManager.RecommendMsg"),
					global::B.Localizer.Get("AndroidJavaManager.PostName"),
					global::B.Localizer.Get("AndroidJavaManager.PostLink"),
					global::B.Localizer.Get("AndroidJavaManager.PostCaption"),
					global::B.Localizer.Get("AndroidJavaManager.PostDesc"),
					global::B.Localizer.Get("AndroidJavaManager.PostPic")
				}, value => (object)System.Convert.ToString(value).Replace("\\", "\\\\").Replace("'", "\\'")));
				post = "{" + post + "}";
				AddChild<FacebookBridge>();
				GetState<FacebookBridge>().Invoke("recommendApp", post);
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			base.ApplyLayout(Magic.Gui.Unity.Reader.GuiReader.Read("StateGameMenuFbRanking"));
			ButtonBack.OnClick = OnBack;
			ButtonPageUp.OnClick = OnPageUp;
			ButtonPageDown.OnClick = OnPageDown;
			string inviteText = global::B.Localizer.Get("StateGameMenuFbRanking.ButtonInvite");
			rows = new List<RankRow>();
			// Rows are collected until any of the four controls for index i is missing. For
			// example, complete sets 0 to 4 give five rows.
			for (int i = 0; ; i++)
			{
				RankRow row = new RankRow();
				row.LabelRank = ((Control)(object)FindControl()).GetControlById<Label>("LabelRank" + i);
				row.LabelName = ((Control)(object)FindControl()).GetControlById<Label>("LabelName" + i);
				row.LabelResult = ((Control)(object)FindControl()).GetControlById<Label>("LabelResult" + i);
				row.ButtonInvite = ((Control)(object)FindControl()).GetControlById<Button>("ButtonInvite" + i);
				if (row.LabelRank == null || row.LabelName == null || row.LabelResult == null || row.ButtonInvite == null)
				{
					break;
				}
				row.ButtonInvite.OnClick = OnInvite;
				row.ButtonInvite.SetText(inviteText);
				rows.Add(row);
			}
			// The lists are reset on each enable, before the first ShowPage and the getFriends
			// request.
			friends = new List<FriendEntry>();
			appFriends = new List<FriendEntry>();
			rankings = new List<global::C.Ranking.FriendEntry>();
			ShowPage(0);
			AddChild<FacebookBridge>();
			GetState<FacebookBridge>().Invoke("getFriends");
		}

		private void OnInvite(Button button)
		{
			inviteTarget = button.Tag as FriendEntry;
			if (inviteTarget != null)
			{
				AddChild<global::C.ConfirmDialogNode>();
				GetState<global::C.ConfirmDialogNode>().Text.SetText(string.Format(global::B.Localizer.Get("StateGameMenuFbRanking.Confirm"), inviteTarget.FriendName));
			}
		}

		private void ShowPage(int newPage)
		{
			page = newPage;
			string nickname = GetState<global::C.ProfileState>().GetProfile().Player.Nickname;
			int total = rankings.Count + appFriends.Count + friends.Count;
			ButtonPageUp.SetEnabled(page > 0);
			// With 5 rows and 12 entries, page 2 covers indexes 10–14, and 15 < 12 fails, so page
			// down is disabled.
			ButtonPageDown.SetEnabled((page + 1) * rows.Count < total);
			for (int index = page * rows.Count; index < (page + 1) * rows.Count; index++)
			{
				RankRow row = rows[index - page * rows.Count];
				// Rank and result show only for ranked entries; friend rows show just the name and
				// the invite button.
				row.LabelRank.Visible = index < rankings.Count;
				row.LabelName.Visible = index < total;
				row.LabelResult.Visible = index < rankings.Count;
				if (index < rankings.Count)
				{
					global::C.Ranking.FriendEntry ranking = rankings[index];
					// Kv is divided by 1000 and shown with two decimals, so 123456 becomes
					// "123.46", or "123.46 m" when trackId is -1.
					float distance = ranking.Kv / 1000f;
					row.LabelRank.SetText((index + 1).ToString());
					row.LabelName.SetText(ranking.KX);
					row.LabelResult.SetText(distance.ToString(trackId == -1 ? "0.00 m" : "0.00"));
					row.ButtonInvite.Visible = false;
					// The row whose name equals the player's nickname is bold.
					UnityEngine.FontStyle style = ranking.KX == nickname ? UnityEngine.FontStyle.Bold : UnityEngine.FontStyle.Normal;
					row.LabelRank.SetFontStyle(style);
					row.LabelName.SetFontStyle(style);
					row.LabelResult.SetFontStyle(style);
				}
				else if (index < rankings.Count + appFriends.Count)
				{
					FriendEntry friend = appFriends[index - rankings.Count];
					row.LabelName.SetText(friend.FriendName);
					row.LabelName.SetFontStyle(UnityEngine.FontStyle.Normal);
					row.ButtonInvite.Visible = true;
					row.ButtonInvite.Tag = friend;
				}
				else if (index < total)
				{
					FriendEntry friend = friends[index - rankings.Count - appFriends.Count];
					row.LabelName.SetText(friend.FriendName);
					row.LabelName.SetFontStyle(UnityEngine.FontStyle.Normal);
					row.ButtonInvite.Visible = true;
					row.ButtonInvite.Tag = friend;
				}
				else
				{
					// Past the end, the name is already hidden above and the invite button is
					// hidden here.
					row.ButtonInvite.Visible = false;
				}
			}
		}

		private void OnBack(Button button)
		{
			ChangeState<global::c.MainMenuState>();
		}

		private void OnPageUp(Button button)
		{
			// Page up is disabled on page 0 by ShowPage, which keeps the page from going negative.
			ShowPage(page - 1);
		}

		private void OnPageDown(Button button)
		{
			ShowPage(page + 1);
		}

		public class FriendEntry
		{
			public string FriendId;
			public string FriendName;
		}

		/// <summary>
		/// A struct of control references, so changes made through a copy read from rows still
		/// reach the shared controls.
		/// </summary>
		private struct RankRow
		{
			public Button ButtonInvite;
			public Label LabelName;
			public Label LabelRank;
			public Label LabelResult;
		}
	}
}
