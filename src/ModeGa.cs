using App.Chat;
using B;
using Game;
using UnityEngine;
using Magic.Core;
using Magic.Gui.Unity.Controls;

public class ModeGa : State
{
	public ModeGa()
	{
	}

	/// <summary>
	/// The flag is inverted: passing true disables the settings and login controls.
	/// </summary>
	public void SetInteractable(bool value)
	{
		Control control = State.GetState<SettingsPanel>().findControl() as Control;

		if (control != null)
		{
			control.enabled = !value;
		}

		control = State.GetState<LoginScreen>().findControl() as Control;

		if (control != null)
		{
			control.enabled = !value;
		}
	}

	public override void OnEnable2()
	{
		base.OnEnable2();

		// On mobile the mode leaves at once and none of the chat screens are created.
		if (DebugLog.GetPlatform() == MagicPlatform.MOBILE)
		{
			this.Leave();

			return;
		}

		// The child screens are added in this fixed order.
		this.AddChild<ContactsPanel>();
		this.AddChild<ChatManager>();
		this.AddChild<ChatPanel>();
		this.AddChild<LoginScreen>();
	}
}
