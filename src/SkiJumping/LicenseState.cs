/*
 * Modal license prompt: it closes at once when the license text is empty. Otherwise it shows the
 * layout, and OK records acceptance in the user config, saves and closes.
 */
using Magic.Gui.Unity.Controls;

namespace SkiJumping
{
	public class LicenseState : State
	{
		public Button ButtonOk;

		public override void OnEnable2()
		{
			base.OnEnable2();
			string text = global::B.Localizer.Get("StateGameMenuLicense.TextLicense", string.Empty);
			if (string.IsNullOrEmpty(text))
			{
				Close();
				return;
			}
			IsModal = true;
			ApplyLayout((global::B.JumpSettings)Magic.Gui.Unity.Reader.GuiReader.Read("StateGameMenuLicense"));
			ButtonOk.OnClick = OnOk;
		}

		private void Accept()
		{
			XmlGameUserConfig config = (XmlGameUserConfig)GetState<global::c.UserConfigState>().GetConfig();
			config.AcceptedLicense = true;
			// Saved so StartupState does not open the prompt again.
			GetState<global::c.UserConfigState>().Save();
			Close();
		}

		private void OnOk(Button button)
		{
			Accept();
		}
	}
}
