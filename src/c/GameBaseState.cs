using System;
using App.Ads;
using App.Chat;
using B;
using UnityEngine;

namespace c
{
/// <summary>
/// The root state, created by the host. Awake sets the framework up and opens the modes: the
/// connection, telemetry, the chat overlay, then the menu (or, with "-validate nickname password",
/// the validation mode).
/// </summary>
public class GameBaseState : State
{
	public virtual void Awake()
	{
		Register(this);
		// The game loop's object bears the name that the Facebook plug-in sends its replies to.
		new GameObject("AndroidJavaManager", typeof(GameLoop));
		ApplyLanguage();
		AddChild<ConnectionState>();
		AddChild<Telemetry>();
		AddChild<ModeGa>();
		string[] args = Environment.GetCommandLineArgs();
		int i = Array.IndexOf(args, "-validate");
		if (i >= 0 && i + 2 < args.Length)
		{
			ValidationModeState validation = GetState<ValidationModeState>();
			validation.Nickname = args[i + 1];
			validation.Password = args[i + 2];
			AddChild(validation);
		}
		else
		{
			AddChild<ModeMenu>();
		}
	}

	/// <summary>Reloads the strings for the configured language.</summary>
	public void ApplyLanguage()
	{
		Localizer.Load(GetState<UserConfigState>().GetConfig().Language);
		foreach (State open in Open())
		{
			Relabel(open.FindControl());
		}
	}

	// Texts that come straight from the string table follow the language; texts set by code stay.
	private static void Relabel(Magic.Gui.Unity.Controls.Control control)
	{
		Magic.Gui.Unity.Controls.TextControl text = control as Magic.Gui.Unity.Controls.TextControl;
		string value = text != null ? Localizer.Get(text.GetKey(), null) : null;
		if (value != null)
		{
			text.SetText(value);
		}
		foreach (Magic.Gui.Unity.Controls.Control child in control != null ? control.GetChildren() : new Magic.Gui.Unity.Controls.Control[0])
		{
			Relabel(child);
		}
	}

	public virtual void OnGameHidden()
	{
	}

	public virtual void OnGameShown()
	{
	}

	private void OnApplicationFocus(bool focused)
	{
		OnApplicationPause(!focused);
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			OnGameHidden();
		}
		else
		{
			OnGameShown();
		}
	}
}
}
