/*
 * Adds a friends ranking tab to the race result screen, beside the international and national
 * tabs. Clicking the Facebook button shows the cached friends list, or asks a FacebookBridge child
 * for "getAppFriends" when nothing is cached. When that bridge closes, the returned ids are sent
 * as a FriendsCommand through a CommandDialog child. When that dialog closes without failure, the
 * returned list is cut to a nine-row window around the player and shown. OnEnable2 clears the
 * cache, so each showing of the screen fetches the list again.
 */
namespace SkiJumping {
    using System;
    using System.Collections.Generic;
    using C;
    using Magic.Game.Common.Profile;
    using Magic.Gui.Unity.Controls;

    public class FacebookFriendsMenu : RaceResultState {
        public Button ButtonFacebook;

        public Canvas CanvasFacebook;

        private List<Ranking.FriendEntry> friends;

        private int ownIndex;

        /// <summary>
        /// The Facebook tab's selection marker is hidden before the base class marks the
        /// international tab.
        /// </summary>
        protected override void ShowInternational() {
            if (CanvasFacebook.Visible) {
                CanvasFacebook.GetControlById<Image>("ImageSelected").Visible = false;
            }

            base.ShowInternational();
        }

        /// <summary>
        /// Same as ShowInternational, for the national tab.
        /// </summary>
        protected override void ShowNational() {
            if (CanvasFacebook.Visible) {
                CanvasFacebook.GetControlById<Image>("ImageSelected").Visible = false;
            }

            base.ShowNational();
        }

        public override void OnChildClosed(ControlNode child) {
            base.OnChildClosed(child);
            FacebookBridge bridge = child as FacebookBridge;
            if (bridge != null && bridge.ResponseArgs != null) {
                switch (bridge.ResponseArgs[0]) {
                    case "getAppFriends":
                        if (bridge.ResponseArgs.Length > 0) {
                            List<string> friendIds = new List<string>(bridge.ResponseArgs);
                            // Slot 0 holds the command name "getAppFriends", so it is overwritten
                            // with the player's own social id, leaving the player followed by the
                            // friend ids.
                            friendIds[0] = State.GetState<ProfileState>().GetProfile().Player.SocialId;
                            c.RaceModeState raceMode = State.GetState<c.RaceModeState>();
                            // A tournament ranking is requested by tournament id; any other race
                            // is requested by track id and weather.
                            State.GetState<CommandDialog>().AddCommand(!IsTournament ? new FriendsCommand(raceMode.TrackId, (int)raceMode.GetWeather(), friendIds) : new FriendsCommand(raceMode.GetTournamentId(), friendIds));
                            AddChild(State.GetState<CommandDialog>());
                        }
                        break;
                }

                return;
            }

            CommandDialog commandDialog = child as CommandDialog;
            if (commandDialog != null) {
                if (!commandDialog.HasFailed()) {
                    FriendsCommand friendsCommand;
                    if ((friendsCommand = commandDialog.GetCommand<FriendsCommand>()) != null && !friendsCommand.HasFailed()) {
                        friends = friendsCommand.Lt;
                        ownIndex = -1;
                        // The active jumper's nickname is matched against each entry's KX to find
                        // the player's row; ownIndex stays -1 if no entry matches.
                        string ownId = State.GetState<JumpRaceState>().GetActiveJumper().GetCurrentRound().Player.Nickname;
                        for (int i = 0; i < friends.Count; i++) {
                            Ranking.FriendEntry friend = friends[i];
                            if (friend.KX == ownId) {
                                ownIndex = i;
                                break;
                            }
                        }

                        // The window keeps 9 rows with up to two rows after the player, or one if
                        // the player is last. Example: 20 entries with the player at 15 gives 15 -
                        // (9 - 2) = 8 leading rows removed, which puts the player at index 7. The
                        // list is then cut to 9 entries, so two rows follow the player. If the
                        // player is not found, nothing is removed at the front.
                        int rowsAfterOwn = ((ownIndex != friends.Count - 1) ? 2 : 1);
                        if (ownIndex - (9 - rowsAfterOwn) > 0) {
                            friends.RemoveRange(0, ownIndex - (9 - rowsAfterOwn));
                        }

                        if (friends.Count > 9) {
                            friends.RemoveRange(9, friends.Count - 9);
                        }

                        // The removals shift indices, so the player's row is searched again.
                        for (int i = 0; i < friends.Count; i++) {
                            if (friends[i].KX == ownId) {
                                ownIndex = i;
                                break;
                            }
                        }

                        ShowFacebookRanking();
                    }
                }

                return;
            }
        }

        public override void OnEnable2() {
            base.OnEnable2();
            friends = null;
            ButtonFacebook.OnClick = new Action<Button>(OnFacebookClick);
            // The Facebook tab appears only outside training, when the race mode is online and the
            // profile is linked to Facebook.
            CanvasFacebook.Visible = !IsTraining && !State.GetState<c.RaceModeState>().IsOffline() && State.GetState<ProfileState>().GetProfile().Player.SocialNetworkType == SocialNetworkType.FACEBOOK;
        }

        private void ShowFacebookRanking() {
            XmlProfile profile = State.GetState<ProfileState>().GetProfile();
            // Default or offline profiles get no friends ranking, and the tab markers stay
            // unchanged.
            if (profile.IsDefaultProfile || !profile.IsOnline) {
                return;
            }

            CanvasFacebook.GetControlById<Image>("ImageSelected").Visible = true;
            CanvasInternational.GetControlById<Image>("ImageSelected").Visible = false;
            CanvasNational.GetControlById<Image>("ImageSelected").Visible = false;
            // A null or empty cache starts a new fetch. The ranking is shown later, from
            // OnChildClosed, once the FriendsCommand returns.
            if (friends == null || friends.Count == 0) {
                AddChild<FacebookBridge>();
                State.GetState<FacebookBridge>().Invoke("getAppFriends", new object[0]);
                return;
            }

            ShowRankings(friends, ownIndex);
            // The ranking canvas is refreshed directly only when no layout pass is already
            // pending.
            if (!((Control)(object)FindControl()).IsLayoutPending()) {
                CanvasRanking.RefreshLayout();
            }
        }

        private void OnFacebookClick(Button button) {
            ShowFacebookRanking();
        }

    }

}
