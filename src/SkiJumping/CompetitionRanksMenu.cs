/*
 * Ranking menu that adds a fetch command to the ranking dialog when the profile is not the default
 * one and no competition ranks are cached yet. When the dialog closes and the command succeeded,
 * the result is cached on ModeMenu, so later openings skip the fetch.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using UnityEngine;
using B;

namespace SkiJumping
{
    public class CompetitionRanksMenu : c.RankingMenuState
    {
        protected override void PrepareRankingDialog(C.CommandDialog aDialog)
        {
            XmlProfile profile = State.GetState<C.ProfileState>().GetProfile();
            if (!profile.IsDefaultProfile && State.GetState<ModeMenu>().CompetitionRanks == null)
            {
                aDialog.AddCommand(new C.CompetitionRanksCommand(null));
            }
        }

        public override void OnChildClosed(ControlNode aChild)
        {
            C.CommandDialog commandDialog = aChild as C.CommandDialog;
            if (commandDialog == null)
            {
                return;
            }
            C.CompetitionRanksCommand command = commandDialog.GetCommand<C.CompetitionRanksCommand>();
            // The dialog and the command must both report success. Otherwise the cache stays null
            // and the next ranking dialog requests the ranks again.
            if (!commandDialog.HasFailed() && command != null && !command.HasFailed())
            {
                State.GetState<ModeMenu>().CompetitionRanks = command.kc;
            }
            base.OnChildClosed(aChild);
        }
    }
}
