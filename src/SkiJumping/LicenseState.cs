using Magic.Gui.Unity.Controls;

namespace SkiJumping
{
	public class LicenseState : State
	{
		public Button ButtonOk;

		public override void OnEnable2()
		{
			base.OnEnable2();
			// An empty licence text means there is nothing to accept, so the state closes at once.
			string text = global::B.Localizer.a("StateGameMenuLicense.TextLicense", string.Empty);
			if (string.IsNullOrEmpty(text))
			{
				J();
				return;
			}
			GS = true;
			a((global::B.JumpSettings)Magic.Gui.Unity.Reader.GuiReader.A("StateGameMenuLicense"));
			ButtonOk.OnClick = OnOk;
		}

		private void Accept()
		{
			// The acceptance is saved right away so the licence is not shown again on the next
			// start.
			XmlGameUserConfig config = (XmlGameUserConfig)GetState<global::c.UserConfigState>().B();
			config.AcceptedLicense = true;
			GetState<global::c.UserConfigState>().F();
			J();
		}

		private void OnOk(Button button)
		{
			Accept();
		}
	}
}
