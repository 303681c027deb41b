/*
 * Replay search page inside the race options panel. Back closes both this page and the panel.
 * Playback switches the state two levels up to ReplayPlaybackState. The replay button is enabled
 * only while the nickname field has text.
 */
using Race.Base;
using Magic.Gui.Unity.Controls;

namespace SkiJumping
{
	public class ReplayMenu : ReplaySearchState
	{
		public override void OnBackRequested(ref bool handled)
		{
			handled = true;
			Close();
			State.GetState<RaceOptionsState>().Close();
		}

		protected override void GoToReplayPlayback()
		{
			((State)GetParent().GetParent()).ChangeState(State.GetState<ReplayPlaybackState>());
		}

		public override void RefreshReplayButton()
		{
			ButtonReplay.SetEnabled(!string.IsNullOrEmpty(TextInputNickname.GetText()));
		}
	}
}
