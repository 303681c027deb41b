/*
 * Chooses what the jump-result screen shows after a race jump: the base result, or one queued
 * qualification or best-time message at a time. Showing a queued message also fills the
 * RacePostState confirm and post texts, replaces "[t]" in them with the localized track name, and
 * turns on the post button when the profile is linked to Facebook and the race is not training.
 * Returns true when something was shown and false when nothing is left.
 */
namespace SkiJumping {
    using System;
    using B;

    public class RaceJumpResult : JumpEndState {
        protected override bool ShowRaceJumpResult() {
            // When ResultMessage is set the base result is shown and the post flow is skipped.
            if (!string.IsNullOrEmpty(ResultMessage)) {
                return base.ShowRaceJumpResult();
            }

            // Queued QualificationMessages entries come first, one per call; BestTimeMessage is emptied after use, so each message
            // is shown only once.
            if (QualificationMessages.Count > 0 || !string.IsNullOrEmpty(BestTimeMessage)) {
                c.RaceModeState raceMode = State.GetState<c.RaceModeState>();
                // The Facebook post button is offered only when the profile is linked to Facebook
                // and the race is not training.
                bool showSocialButton = State.GetState<C.ProfileState>().GetProfile().Player.SocialNetworkType == Magic.Game.Common.Profile.SocialNetworkType.FACEBOOK && raceMode.GetRaceType() != Magic.Game.Common.User.RaceType.TRAINING;
                RacePostState postState = State.GetState<RacePostState>();
                if (QualificationMessages.Count > 0) {
                    ShowMessage(QualificationMessages[0]);
                    QualificationMessages.RemoveAt(0);
                    // A qualification message always uses the qualified texts, whatever
                    // RecordKinds holds.
                    postState.ConfirmMessage = Localizer.Get("StateGameMobileRaceJumpResult.ConfirmQualified");
                    postState.PostMessage = Localizer.Get("StateGameMobileRaceJumpResult.PostQualified");
                } else {
                    ShowMessage(BestTimeMessage);
                    BestTimeMessage = string.Empty;
                    // RecordKinds marker 1 selects the first-time texts ending in Q and marker 2 those
                    // ending in T; without either, the race type picks the best-time texts.
                    if (RecordKinds.Contains(1)) {
                        postState.ConfirmMessage = Localizer.Get("StateGameMobileRaceJumpResult.ConfirmFirstTimeQ");
                        postState.PostMessage = Localizer.Get("StateGameMobileRaceJumpResult.PostFirstTimeQ");
                    } else if (RecordKinds.Contains(2)) {
                        postState.ConfirmMessage = Localizer.Get("StateGameMobileRaceJumpResult.ConfirmFirstTimeT");
                        postState.PostMessage = Localizer.Get("StateGameMobileRaceJumpResult.PostFirstTimeT");
                    } else if (raceMode.GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT) {
                        postState.ConfirmMessage = Localizer.Get("StateGameMobileRaceJumpResult.ConfirmBestTimeT");
                        postState.PostMessage = Localizer.Get("StateGameMobileRaceJumpResult.PostBestTimeT");
                    } else {
                        postState.ConfirmMessage = Localizer.Get("StateGameMobileRaceJumpResult.ConfirmBestTimeQ");
                        postState.PostMessage = Localizer.Get("StateGameMobileRaceJumpResult.PostBestTimeQ");
                    }
                }

                // Track names are localized keys, so the name is resolved before being placed into
                // both texts.
                string trackName = Localizer.Get(raceMode.GetTrackName());
                postState.ConfirmMessage = postState.ConfirmMessage.Replace("[t]", trackName);
                postState.PostMessage = postState.PostMessage.Replace("[t]", trackName);
                // Switches the dialog between a plain OK button and the post canvas.
                postState.SetPostMode(showSocialButton);
                return true;
            }

            return false;
        }

    }

}
