namespace SkiJumping {
    using System;
    using B;

    /// <summary>
    /// Jump result screen that, after the base results, walks through queued qualification and
    /// best-time messages, and can offer a social post for each.
    /// </summary>
    public class RaceJumpResult : JumpEndState {
        protected override bool ShowRaceJumpResult() {
            // When cZ is set the base result is shown and the post flow is skipped.
            if (!string.IsNullOrEmpty(cZ)) {
                return base.ShowRaceJumpResult();
            }

            // Queued cz entries come first, one per call; cy is emptied after use, so each message
            // is shown only once.
            if (cz.Count > 0 || !string.IsNullOrEmpty(cy)) {
                c.RaceModeState raceMode = State.GetState<c.RaceModeState>();
                // Posting is offered only to FACEBOOK profiles, and never in training.
                bool showSocialButton = State.GetState<C.ProfileState>().B().Player.SocialNetworkType == Magic.Game.Common.Profile.SocialNetworkType.FACEBOOK && raceMode.F() != Magic.Game.Common.User.RaceType.TRAINING;
                RacePostState postState = State.GetState<RacePostState>();
                if (cz.Count > 0) {
                    a(cz[0]);
                    cz.RemoveAt(0);
                    postState.ConfirmMessage = Localizer.a("StateGameMobileRaceJumpResult.ConfirmQualified");
                    postState.PostMessage = Localizer.a("StateGameMobileRaceJumpResult.PostQualified");
                } else {
                    a(cy);
                    cy = string.Empty;
                    // DB marker 1 selects the first-time texts ending in Q and marker 2 those
                    // ending in T; without either, the race type picks the best-time texts.
                    if (DB.Contains(1)) {
                        postState.ConfirmMessage = Localizer.a("StateGameMobileRaceJumpResult.ConfirmFirstTimeQ");
                        postState.PostMessage = Localizer.a("StateGameMobileRaceJumpResult.PostFirstTimeQ");
                    } else if (DB.Contains(2)) {
                        postState.ConfirmMessage = Localizer.a("StateGameMobileRaceJumpResult.ConfirmFirstTimeT");
                        postState.PostMessage = Localizer.a("StateGameMobileRaceJumpResult.PostFirstTimeT");
                    } else if (raceMode.F() == Magic.Game.Common.User.RaceType.TOURNAMENT) {
                        postState.ConfirmMessage = Localizer.a("StateGameMobileRaceJumpResult.ConfirmBestTimeT");
                        postState.PostMessage = Localizer.a("StateGameMobileRaceJumpResult.PostBestTimeT");
                    } else {
                        postState.ConfirmMessage = Localizer.a("StateGameMobileRaceJumpResult.ConfirmBestTimeQ");
                        postState.PostMessage = Localizer.a("StateGameMobileRaceJumpResult.PostBestTimeQ");
                    }
                }

                string trackName = Localizer.a(raceMode.G());
                // "[t]" in the localized texts is replaced with the localized track name.
                postState.ConfirmMessage = postState.ConfirmMessage.Replace("[t]", trackName);
                postState.PostMessage = postState.PostMessage.Replace("[t]", trackName);
                postState.SetPostMode(showSocialButton);
                return true;
            }

            return false;
        }

    }

}
