/*
 * Track selection menu with a Facebook friends ranking button. ShowFacebookRanking opens a profile
 * state for a default profile and asks for confirmation when no social network is linked.
 * Otherwise it works out a ranking id and switches to FacebookRankingState. OnChildClosed drives
 * the linking steps. An accepted confirmation invokes "logout" on a FacebookBridge, the logout
 * response invokes "getUserInfo", and that response is sent as a SocialLoginCommand. A successful
 * login selects the profile as Facebook and retries. A closing ConnectionCheckState also retries
 * while the Facebook button is selected.
 */
namespace SkiJumping {
    using System;
    using System.Collections.Generic;
    using B;
    using C;
    using Magic.Game.Common.Profile;
    using Magic.Gui.Unity.Controls;

    public class RankingMenu : TrackSelectMenu {
        public Button ButtonFbRanking;

        public Canvas CanvasNext;

        public Canvas CanvasPrev;

        public override void OnChildClosed(ControlNode child) {
            base.OnChildClosed(child);
            // selectedButton is set by ShowFacebookRanking for a default profile, so this resumes
            // that request.
            if (child is c.ConnectionCheckState && selectedButton == ButtonFbRanking) {
                ShowFacebookRanking();
                return;
            }

            ConfirmDialogNode confirmDialog = child as ConfirmDialogNode;
            // Any accepted confirmation starts the linking steps with a Facebook logout.
            if (confirmDialog != null && confirmDialog.IsAccepted()) {
                AddChild<FacebookBridge>();
                State.GetState<FacebookBridge>().Invoke("logout", new object[0]);
                return;
            }

            FacebookBridge bridge = child as FacebookBridge;
            CommandDialog commandDialog;
            if (bridge != null && bridge.ResponseArgs != null) {
                switch (bridge.ResponseArgs[0]) {
                    case "logout":
                        AddChild<FacebookBridge>();
                        State.GetState<FacebookBridge>().Invoke("getUserInfo", new object[0]);
                        return;
                    case "getUserInfo": {
                            // Slot 1 of the getUserInfo response is passed unchanged to the login
                            // command.
                            string value = bridge.ResponseArgs[1];
                            State.GetState<CommandDialog>().AddCommand(new SocialLoginCommand(value));
                            AddChild<CommandDialog>();
                            return;
                        }
                }
                return;
            }

            if ((commandDialog = child as CommandDialog) != null && !commandDialog.HasFailed()) {
                SocialLoginCommand loginCommand;
                if ((loginCommand = commandDialog.GetCommand<SocialLoginCommand>()) != null && !loginCommand.HasFailed()) {
                    XmlProfile profile = State.GetState<ProfileState>().GetProfile();
                    // The profile keeps its nickname but takes the social id returned by the login
                    // and becomes a Facebook profile.
                    State.GetState<ProfileState>().SelectProfile(profile.Player.Nickname, loginCommand.GetSocialId(), SocialNetworkType.FACEBOOK);
                    ShowFacebookRanking();
                    return;
                }
            }
        }

        protected override void OnLateEnable() {
            base.OnLateEnable();
            List<XmlAppTrack> tracks = State.GetState<AccountState>().Edition.GetTracks();
            // With fewer than two tracks there is nothing to page through, so the next and
            // previous arrows are hidden.
            if (tracks.Count < 2) {
                CanvasNext.Visible = (CanvasPrev.Visible = false);
            }

            ButtonFbRanking.OnClick = new Action<Button>(OnFbRankingClick);
        }

        protected override bool IsQualifyingChild(ControlNode child) {

            // FacebookRegisterState counts as qualifying, in addition to whatever the base class
            // accepts.
            return base.IsQualifyingChild(child) || child is FacebookRegisterState;
        }

        private void ShowFacebookRanking() {
            XmlProfile profile = State.GetState<ProfileState>().GetProfile();
            if (profile.IsDefaultProfile) {
                selectedButton = ButtonFbRanking;
                AddChild<c.ProfileState>();
                return;
            }
            
            if (profile.Player.SocialNetworkType == SocialNetworkType.NONE) {
                AddChild<ConfirmDialogNode>();
                State.GetState<ConfirmDialogNode>().Text.SetText(Localizer.Get("StateGameMobileMenuTrackSelection.Confirm"));
                return;
            }

            // rankingId stays -1 unless the current time falls strictly inside trackEntry's local
            // start and end dates and trackEntry belongs to the current track. Example: an entry
            // for track 3 whose window covers now gives its Id; on track 4 it gives -1.
            int rankingId = -1;
            int trackId = State.GetState<AccountState>().GetTrackIndex(currentTrackName);
            if (trackEntry != null
                && DateTime.Now > trackEntry.LocalStartDate
                && DateTime.Now < trackEntry.LocalEndDate
                && trackId == trackEntry.TrackId) {

                rankingId = trackEntry.Id;
            }

            State.GetState<FacebookRankingState>().trackId = rankingId;
            ChangeState<FacebookRankingState>();
            return;

        }

        private void OnFbRankingClick(Button button) {
            ShowFacebookRanking();
        }

    }

}
