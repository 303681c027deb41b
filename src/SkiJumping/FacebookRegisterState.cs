/*
 * Registers a nickname for a Facebook account with no game account, using the id and secret set by
 * the login state. Register sends a ScoreSubmission through the CommandDialog. After it succeeds,
 * the dialog reopens with a social login for the same id. When that login succeeds, the Facebook
 * profile is selected, marked online and the screen closes. Back logs out through the bridge, and
 * the screen returns to the previous state once the bridge closes.
 */
using Magic.Gui.Unity.Controls;

namespace SkiJumping
{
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
			if (dialog != null && !dialog.HasFailed())
			{
				if (dialog.HasRegistration())
				{
					// The same dialog instance is reused: the social login is queued and the
					// dialog reopened.
					GetState<global::C.CommandDialog>().AddSocialLogin(accountId);
					AddChild<global::C.CommandDialog>();
				}
				else if (dialog.HasLogin())
				{
					global::d.FacebookSession session = GetState<global::C.CommandDialog>().GetSession();
					Magic.Game.Common.Profile.XmlProfile profile = GetState<global::C.ProfileState>().SelectProfile(session.QJ, accountId, Magic.Game.Common.Profile.SocialNetworkType.FACEBOOK);
					profile.IsOnline = true;
					Close();
				}
			}
			else if (p is FacebookBridge)
			{
				ChangeState(PreviousState);
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			base.ApplyLayout(Magic.Gui.Unity.Reader.GuiReader.Read("StateGameMenuRegisterFb"));
			ButtonBack.OnClick = OnBack;
			ButtonRegister.OnClick = OnRegister;
			ButtonRegister.SetEnabled(false);
		}

		private void Logout()
		{
			AddChild<FacebookBridge>();
			GetState<FacebookBridge>().Invoke("logout");
		}

		public override void Update()
		{
			base.Update();
			// Re-checked every frame, so Register is enabled only while the nickname is non-empty.
			ButtonRegister.SetEnabled(!string.IsNullOrEmpty(TextInputNickname.GetText()));
		}

		private void Register()
		{
			Magic.Game.Common.User.XmlUserConfig config = GetState<global::c.UserConfigState>().GetConfig();
			global::C.CommandDialog dialog = GetState<global::C.CommandDialog>();
			global::C.ScoreSubmission request = new global::C.ScoreSubmission();
			request.kz = TextInputNickname.GetText();
			request.kW = accountId;
			request.kV = accountSecret;
			request.LB = 1;
			request.ku = GetState<global::C.AccountState>().Edition.Id;
			request.ky = config.Language;
			request.kw = global::B.DeviceInfo.GetDescription();
			request.kx = global::B.DebugLog.GetDeviceId();
			dialog.AddCommand(request);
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
