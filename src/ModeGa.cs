/*
 * On enable, closes itself on the mobile platform and otherwise adds the contacts panel, chat
 * manager, chat panel and login screen as children; SetInteractable toggles the settings and login
 * controls when they are found.
 */
using App.Chat;
using B;
using UnityEngine;
using Magic.Gui.Unity.Controls;

public class ModeGa : State
{
	public ModeGa()
	{
	}

	public void SetInteractable(bool value)
	{
		Control control = State.GetState<SettingsPanel>().FindControl() as Control;

		if (control != null)
		{
			control.enabled = value;
		}

		control = State.GetState<LoginScreen>().FindControl() as Control;

		if (control != null)
		{
			control.enabled = value;
		}
	}

	public override void OnEnable2()
	{
		base.OnEnable2();

		if (DebugLog.GetPlatform() == MagicPlatform.MOBILE)
		{
			this.Close();

			return;
		}

		this.AddChild<ContactsPanel>();
		this.AddChild<ChatManager>();
		this.AddChild<ChatPanel>();
		this.AddChild<LoginScreen>();
	}
}
