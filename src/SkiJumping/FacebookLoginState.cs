/*
 * Adds Facebook login to the profile screen. The button opens a FacebookBridge asking for user
 * info. When it closes, the id and one more field are kept, and a silent CommandDialog carrying a
 * social login is opened. HandleCommandDialog routes the dialog's result. Success selects the
 * profile and queues uploads or a sync. A failed login with no error moves to
 * FacebookRegisterState. A finished sync loads the server's appearance and controls into the
 * profile and leaves through the back button.
 */
using Magic.Gui.Unity.Controls;

namespace SkiJumping
{
	public class FacebookLoginState : global::c.ProfileState
	{
		public Button ButtonLoginFb;
		private string accountSecret;
		private string accountId;

		public override void OnChildClosed(ControlNode p)
		{
			base.OnChildClosed(p);
			if (p is global::C.CommandDialog)
			{
				HandleCommandDialog((global::C.CommandDialog)p);
			}
			FacebookBridge bridge = p as FacebookBridge;
			// Index 1 is kept as the account id and index 3 as the secret; index 2 is not read.
			if (bridge != null && bridge.ResponseArgs != null && bridge.ResponseArgs[0] == "getUserInfo")
			{
				accountId = bridge.ResponseArgs[1];
				accountSecret = bridge.ResponseArgs[3];
				// The shared CommandDialog instance gets the social login and is then reopened as
				// a child.
				global::C.CommandDialog dialog = GetState<global::C.CommandDialog>();
				dialog.AddSocialLogin(accountId);
				dialog.Silent = true;
				AddChild(dialog);
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			ButtonLoginFb.OnClick = OnLoginFb;
			// With NormalLogin off, only the Facebook button stays usable.
			if (!((XmlGameEdition)GetState<global::C.AccountState>().Edition).NormalLogin)
			{
				ButtonLogin.Visible = false;
				ButtonRegister.Visible = false;
			}
		}

		private void LoginFb()
		{
			AddChild<FacebookBridge>();
			GetState<FacebookBridge>().Invoke("getUserInfo");
		}

		private void HandleCommandDialog(global::C.CommandDialog p)
		{
			if ((p.HasLogin() || p.HasRegistration()) && !p.HasFailed())
			{
				global::d.LoginResult login = GetState<global::C.CommandDialog>().GetSession();
				// A non-empty Qn selects the profile as a Facebook profile by QJ and Qn; otherwise
				// it is selected by QJ and Qj.
				Magic.Game.Common.Profile.XmlProfile profile = !string.IsNullOrEmpty(login.Qn)
					? GetState<global::C.ProfileState>().SelectProfile(login.QJ, login.Qn, Magic.Game.Common.Profile.SocialNetworkType.FACEBOOK)
					: GetState<global::C.ProfileState>().SelectProfile(login.QJ, login.Qj);
				if (!profile.IsDefaultProfile)
				{
					if (profile.Controls.OnlineSaved == false)
					{
						p.AddCommand(new global::C.AppearanceSaveCommand(Property.CONTROLS, profile.Controls.ToString()));
					}
					if (profile.Settings.OnlineSaved == false)
					{
						p.AddCommand(new global::C.AppearanceSaveCommand(Property.APPEARANCE, profile.Settings.ToString()));
					}
				}
				// For a non-default profile, the sync is skipped only when both controls and
				// settings were unsaved and are both being uploaded.
				if (profile.IsDefaultProfile || profile.Controls.OnlineSaved != false || profile.Settings.OnlineSaved != false)
				{
					p.AddCommand(new global::C.ProfileSyncCommand());
				}
				// Reopening the same dialog runs the queued commands; its next close comes back
				// through this method.
				AddChild(p);
				return;
			}
			// The login failed with no error flagged by HasError(); this is taken to mean the id has no
			// account, so registration opens.
			if (p.HasLogin() && p.HasFailed() && !p.HasError())
			{
				FacebookRegisterState register = GetState<FacebookRegisterState>();
				register.accountId = accountId;
				register.accountSecret = accountSecret;
				ChangeState(register);
				return;
			}
			// Any other outcome only matters if the dialog carried a sync command.
			global::C.ProfileSyncCommand sync = p.GetCommand<global::C.ProfileSyncCommand>();
			if (sync != null)
			{
				Magic.Game.Common.Profile.XmlProfile profile = GetState<global::C.ProfileState>().GetProfile();
				if (!p.HasFailed())
				{
					string appearance;
					// kC holds the server's stored values keyed by Property; each missing key or
					// unparsable XML leaves that part of the profile unchanged.
					if (sync.kC.TryGetValue(Property.APPEARANCE, out appearance))
					{
						XmlDictionary settings = XmlTools.LoadXmlFromString(appearance, typeof(XmlDictionary), true, null) as XmlDictionary;
						if (settings != null)
						{
							profile.Settings = settings;
							profile.Settings.OnlineSaved = true;
							ControlNode.Broadcast(new global::C.DressChangedEvent(), true);
						}
					}
					string controls;
					if (sync.kC.TryGetValue(Property.CONTROLS, out controls))
					{
						XmlDictionary loadedControls = XmlTools.LoadXmlFromString(controls, typeof(XmlDictionary), true, null) as XmlDictionary;
						if (loadedControls != null)
						{
							profile.Controls = loadedControls;
							profile.Controls.OnlineSaved = true;
							// Unlike the appearance broadcast, this event names CONTROLS as the
							// changed property.
							global::C.DressChangedEvent changed = new global::C.DressChangedEvent();
							changed.ChangedProperty = Property.CONTROLS;
							ControlNode.Broadcast(changed, true);
						}
					}
				}
				// The online flag follows the dialog outcome even when the sync failed and nothing
				// was loaded.
				profile.IsOnline = !p.HasFailed();
				// Runs the back button's handler, leaving the screen as if it were pressed.
				ButtonBack.OnClick(ButtonBack);
			}
		}

		private void OnLoginFb(Button button)
		{
			LoginFb();
		}
	}
}
