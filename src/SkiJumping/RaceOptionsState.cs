/*
 * Race options panel with Controls and Replay category tabs, each hosting one child page at a
 * time. OnEnable2 clears ControlsChanged, adds the controls page and marks the Controls tab
 * selected. The Replay tab appears only outside training. Clicking a tab swaps the child page in
 * place, and disabling the panel closes its children.
 */
using c;
using Race.Base;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace SkiJumping
{
	public class RaceOptionsState : State
	{
		public Button ButtonCatControls;

		public Button ButtonCatReplay;

		public Canvas CanvasControls;

		public Canvas CanvasReplay;

		/// <summary>
		/// Set by the controls page when sensitivity changes and read by RaceStartMenu to decide
		/// whether controls must be saved.
		/// </summary>
		public bool ControlsChanged;

		public Image ImageControlsSelected;

		public Image ImageReplaySelected;

		private Button selectedCategory;

		public override void OnDisable2()
		{
			CloseChildren();
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			ControlsChanged = false;
			ApplyLayout(GuiReader.Read("StateGameRaceOptions"));
			CanvasReplay.Visible = State.GetState<JumpRaceState>().GetRaceType() != Magic.Game.Common.User.RaceType.TRAINING;
			ButtonCatControls.OnClick = OnCategoryClick;
			ButtonCatReplay.OnClick = OnCategoryClick;
			AddChild<RaceControlsOptionsState>();
			ImageControlsSelected.Visible = true;
			selectedCategory = ButtonCatControls;
		}

		private void OnCategoryClick(Button button)
		{
			// Clicking the tab that is already selected does nothing.
			if (selectedCategory != button)
			{
				selectedCategory = button;
				ImageReplaySelected.Visible = (ImageControlsSelected.Visible = false);
				if (button == ButtonCatControls)
				{
					ChangeChildState<RaceControlsOptionsState>();
					ImageControlsSelected.Visible = true;
				}
				else if (button == ButtonCatReplay)
				{
					ChangeChildState<ReplaySearchState>();
					ImageReplaySelected.Visible = true;
				}
			}
		}

		private void ChangeChildState<TType>() where TType : State
		{
			// Only child 0 is treated as the page. It is replaced in place when it is a State of
			// another type; otherwise nothing changes.
			State state = GetChild(0) as State;
			if (state != null && !(state is TType))
			{
				state.ChangeState(State.GetState<TType>());
			}
		}
	}
}
