using Magic.Gui.Unity.Controls;

namespace SkiJumping
{
	/// <summary>
	/// Creates a new online account for a Facebook id that has none yet, taking a nickname from the
	/// player.
	/// </summary>
	public class FacebookRegisterState : State
	{
		public Button ButtonBack;
		public Button ButtonRegister;
		public string accountSecret;
		public string accountId;
		public TextInput TextInputNickname;

		public override void OnChildClosed(ControlNode p)
		{
			base.OnChildClosed(p);
			global::C.CommandDialog dialog = p as global::C.CommandDialog;
			if (dialog != null && !dialog.e())
			{
				// After a successful registration, the same id is logged in through a second
				// command dialog.
				if (dialog.G())
				{
					GetState<global::C.CommandDialog>().B(accountId);
					AddChild<global::C.CommandDialog>();
				}
				else if (dialog.f())
				{
					global::d.FacebookSession session = GetState<global::C.CommandDialog>().F();
					Magic.Game.Common.Profile.XmlProfile profile = GetState<global::C.ProfileState>().A(session.QJ, accountId, Magic.Game.Common.Profile.SocialNetworkType.FACEBOOK);
					profile.IsOnline = true;
					J();
				}
			}
			else if (p is FacebookBridge)
			{
				// Backing out logs out of Facebook first; the screen changes only once the logout
				// reply closes the bridge.
				ChangeState(Gs);
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			base.a((global::B.JumpSettings)Magic.Gui.Unity.Reader.GuiReader.A("StateGameMenuRegisterFb"));
			ButtonBack.OnClick = OnBack;
			ButtonRegister.OnClick = OnRegister;
			// Stays disabled until the nickname input is valid; the per-frame update turns it on.
			ButtonRegister.a(false);
		}

		private void Logout()
		{
			AddChild<FacebookBridge>();
			GetState<FacebookBridge>().Invoke("logout");
		}

		public override void Update()
		{
			base.Update();
			ButtonRegister.a(!string.IsNullOrEmpty(TextInputNickname.c()));
		}

		private void Register()
		{
			Magic.Game.Common.User.XmlUserConfig config = GetState<global::c.UserConfigState>().B();
			global::C.CommandDialog dialog = GetState<global::C.CommandDialog>();
			global::C.ScoreSubmission request = new global::C.ScoreSubmission();
			request.kz = ((TextControl)TextInputNickname).c();
			request.kW = accountId;
			request.kV = accountSecret;
			request.LB = 1;
			request.ku = GetState<global::C.AccountState>().Kf.Id;
			request.ky = config.Language;
			request.kw = global::B.DeviceInfo.b();
			request.kx = global::B.DebugLog.C();
			dialog.A(request);
			AddChild<global::C.CommandDialog>();
		}

		private void OnBack(Button button)
		{
			Logout();
		}

		private void OnRegister(Button button)
		{
			Register();
		}
	}
}
