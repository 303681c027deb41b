/*
 * Controls page shown inside the race options panel, with a beginner-controls toggle, a
 * tilt-sensitivity slider and a tutorial button. OnEnable2 loads the layout, reads the beginner
 * flag from the active jumper and the sensitivity from the replay director, and wires the
 * handlers. The beginner toggle is applied at once to the jumper and the user config. Sensitivity
 * is only held locally until OnDisable2 stores it in the profile's controls, flags
 * RaceOptionsState.ControlsChanged if it differs from the starting value, and has the replay
 * director reload it.
 */
using B;
using C;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace SkiJumping
{
	public class RaceControlsOptionsState : State
	{
		public Button ButtonBeginner;

		public Button ButtonTutorial;

		public Label LabelBeginnerValue;

		public Slider SliderSensitivity;

		private bool beginnerControls;

		/// <summary>
		/// A field initializer, so it captures the Controls dictionary of the profile current when
		/// this state is constructed.
		/// </summary>
		private XmlDictionary controls = State.GetState<ProfileState>().GetProfile().Controls;

		private float initialSensitivity;

		private float sensitivity;

		public override void OnDisable2()
		{
			controls["TiltSensitivity"] = sensitivity.ToString();
			// The |= keeps a change flagged earlier in the same options session from being
			// cleared.
			State.GetState<RaceOptionsState>().ControlsChanged |= initialSensitivity != sensitivity;
			if (State.GetState<JumpRaceState>().GetReplayDirector() != null)
			{
				State.GetState<JumpRaceState>().GetReplayDirector().LoadSensitivity();
			}
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			ApplyLayout(GuiReader.Read("StateGameRaceOptionsControls"));
			JumpRaceState state = State.GetState<JumpRaceState>();
			beginnerControls = state.GetActiveJumper().BeginnerControls;
			// Both fields start from the same value, so closing without moving the slider does not
			// flag a change.
			sensitivity = (initialSensitivity = state.GetReplayDirector().Sensitivity);
			ButtonBeginner.OnClick = OnBeginnerClick;
			ButtonTutorial.OnClick = OnTutorialClick;
			SliderSensitivity.OnChanged = OnSensitivityChanged;
			SliderSensitivity.Value = sensitivity;
			UpdateBeginnerLabel();
		}

		public override void OnBackRequested(ref bool handled)
		{
			// Back closes this page and the options panel together.
			handled = true;
			Close();
			State.GetState<RaceOptionsState>().Close();
		}

		private void ToggleBeginnerControls()
		{
			beginnerControls = !beginnerControls;
			State.GetState<JumpRaceState>().GetActiveJumper().BeginnerControls = beginnerControls;
			((XmlGameUserConfig)(object)State.GetState<c.UserConfigState>().GetConfig()).BeginnerControls = (beginnerControls);
			UpdateBeginnerLabel();
		}

		private void ReadSensitivity()
		{
			sensitivity = SliderSensitivity.Value;
		}

		private void OpenTutorial()
		{
			// The options panels close before the start menu resets tutorial progress.
			Close();
			State.GetState<RaceOptionsState>().Close();
			State.GetState<RaceStartMenu>().ResetTutorialProgress();
		}

		private void UpdateBeginnerLabel()
		{
			LabelBeginnerValue.SetText(Localizer.Get((!beginnerControls) ? "Off" : "On"));
		}

		private void OnBeginnerClick(Button button)
		{
			ToggleBeginnerControls();
		}

		private void OnTutorialClick(Button button)
		{
			OpenTutorial();
		}

		private void OnSensitivityChanged(Slider slider)
		{
			ReadSensitivity();
		}
	}
}
