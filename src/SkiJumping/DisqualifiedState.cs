using B;
using c;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Race.Base;
using UnityEngine;

namespace SkiJumping
{
    /// <summary>
    /// Shown after a disqualification. It offers restart, replay of the current round, or return to
    /// the main menu.
    /// </summary>
    public class DisqualifiedState : State
    {
        public override void OnEnable2()
        {
            base.OnEnable2();
            base.a((JumpSettings)GuiReader.A("StateGameRaceDisqualified"));
            this.ButtonRestart.OnClick = new System.Action<Button>(this.OnRestartClicked);
            this.ButtonReplay.OnClick = new System.Action<Button>(this.OnReplayClicked);
            this.ButtonMenu.OnClick = new System.Action<Button>(DisqualifiedState.OnMenuClicked);
        }

        public override void HandleKeys()
        {
            if (Input.GetKeyUp(KeyCode.R))
            {
                // R restarts with RaceMenuState's DK flag set. The restart button goes through
                // LeaveState without setting it.
                State.GetState<RaceMenuState>().DK = true;
                this.ChangeState<RaceMenuState>();
                return;
            }

            base.HandleKeys();
        }

        private void LeaveState(bool p)
        {
            if (p)
            {
                JumpRaceState state = State.GetState<JumpRaceState>();
                RaceMenuState2 state2 = State.GetState<RaceMenuState2>();
                // Replay needs an active jumper with a current round, and that round becomes
                // RaceMenuState2's data.
                state2.DM = state.GetActiveJumper().GetCurrentRound();
                this.ChangeState<RaceMenuState2>();
                return;
            }

            this.ChangeState<RaceMenuState>();
        }

        private void OnRestartClicked(Button p)
        {
            this.LeaveState(false);
        }

        private void OnReplayClicked(Button p)
        {
            this.LeaveState(true);
        }

        private static void OnMenuClicked(Button p)
        {
            State.GetState<MenuState>().B();
        }

        public Button ButtonMenu;

        public Button ButtonReplay;

        public Button ButtonRestart;
    }
}
