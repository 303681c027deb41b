/*
 * Screen shown after a disqualified jump: it applies its layout, wires three buttons, and hands
 * control to the race start menu, to replay playback of the active jumper's current round, or to
 * the menu state.
 */
using B;
using c;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Race.Base;
using UnityEngine;

namespace SkiJumping
{
    public class DisqualifiedState : State
    {
        /// <summary>
        /// The button fields are used right after ApplyLayout. Restart and replay both go through
        /// LeaveState, while the menu button only opens MenuState.
        /// </summary>
        public override void OnEnable2()
        {
            base.OnEnable2();
            base.ApplyLayout(GuiReader.Read("StateGameRaceDisqualified"));
            this.ButtonRestart.OnClick = new System.Action<Button>(this.OnRestartClicked);
            this.ButtonReplay.OnClick = new System.Action<Button>(this.OnReplayClicked);
            this.ButtonMenu.OnClick = new System.Action<Button>(DisqualifiedState.OnMenuClicked);
        }

        public override void Update()
        {
            if (Input.GetKeyUp(KeyCode.R))
            {
                // R restarts with the start menu's SkipToRace flag set. The restart button goes through
                // LeaveState without setting it.
                State.GetState<RaceStartMenuState>().SkipToRace = true;
                this.ChangeState<RaceStartMenuState>();
                return;
            }

            base.Update();
        }

        /// <summary>
        /// p picks the target: true plays back the current round, false returns to the race start
        /// menu with SkipToRace left as it was.
        /// </summary>
        private void LeaveState(bool p)
        {
            if (p)
            {
                JumpRaceState state = State.GetState<JumpRaceState>();
                ReplayPlaybackState state2 = State.GetState<ReplayPlaybackState>();
                // Replay needs an active jumper with a current round, and that round becomes
                // ReplayPlaybackState's data.
                state2.ReplayData = state.GetActiveJumper().GetCurrentRound();
                this.ChangeState<ReplayPlaybackState>();
                return;
            }

            this.ChangeState<RaceStartMenuState>();
        }

        private void OnRestartClicked(Button p)
        {
            this.LeaveState(false);
        }

        private void OnReplayClicked(Button p)
        {
            this.LeaveState(true);
        }

        /// <summary>
        /// Unlike the other two handlers this calls no ChangeState; it touches no instance data, so
        /// it can be static.
        /// </summary>
        private static void OnMenuClicked(Button p)
        {
            State.GetState<MenuState>().Open();
        }

        public Button ButtonMenu;

        public Button ButtonReplay;

        public Button ButtonRestart;
    }
}
