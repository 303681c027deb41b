/*
 * Race start menu with a settings button that opens and closes RaceOptionsState, and a label shown
 * while beginner controls are on. InvokeAction holds back the requested action while changed
 * controls of a non-default profile are saved. It serializes the profile's Controls dictionary to
 * XML, queues an AppearanceSaveCommand on a silent CommandDialog and stores the action.
 * OnChildClosed runs the stored action when that dialog closes. Without changes, or for a default
 * profile, the action runs at once.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Race.Base;
using B;
using C;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace SkiJumping
{
	public class RaceStartMenu : RaceStartMenuState
	{
		public Button ButtonSettings;

		public Label LabelBeginnerControls;

		/// <summary>
		/// Holds the action deferred by InvokeAction until the save dialog closes.
		/// </summary>
		private Action pendingAction;

		protected override void InvokeAction(Action onSaved)
		{
			RaceOptionsState state = State.GetState<RaceOptionsState>();
			XmlProfile xmlProfile = State.GetState<ProfileState>().GetProfile();
			if (!xmlProfile.IsDefaultProfile && state.ControlsChanged)
			{
				pendingAction = onSaved;
				try
				{
					string otherSettings = string.Empty;
					string controlsXml = string.Empty;
					if (state.ControlsChanged)
					{
						StringBuilder stringBuilder = new StringBuilder();
						using (StringWriter stringWriter = new StringWriter(stringBuilder))
						{
							XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlDictionary));
							xmlSerializer.Serialize(stringWriter, State.GetState<ProfileState>().GetProfile().Controls);
						}
						controlsXml = stringBuilder.ToString();
						if (!string.IsNullOrEmpty(controlsXml))
						{
							State.GetState<CommandDialog>().AddCommand(new AppearanceSaveCommand(Property.CONTROLS, controlsXml));
						}
					}
					// Cleared before the dialog opens, so a second call does not queue the same
					// save again.
					state.ControlsChanged = false;
					if (!string.IsNullOrEmpty(controlsXml) || !string.IsNullOrEmpty(otherSettings))
					{
						State.GetState<CommandDialog>().Silent = true;
						AddChild<CommandDialog>();
					}
					return;
				}
				catch (Exception ex)
				{
					// XmlSerializer reports failures wrapped in an exception, so the inner one is
					// logged when present. onSaved is not run from here.
					DebugLog.LogError("StateGameMobileRaceStartMenu: failed to serialize player settings", ex.InnerException ?? ex, null);
					return;
				}
			}
			onSaved();
		}

		public override void OnChildClosed(ControlNode child)
		{
			CommandDialog commandDialog = child as CommandDialog;
			// The stored action runs once when a dialog carrying an AppearanceSaveCommand closes,
			// then is cleared.
			if (commandDialog != null && commandDialog.GetCommand<AppearanceSaveCommand>() != null && pendingAction != null)
			{
				pendingAction();
				pendingAction = null;
			}
			if (child is RaceOptionsState)
			{
				// ToggleSettings relabels the button "ButtonClose", so its own key's text is
				// restored, and the beginner label is refreshed in case the option was toggled.
				ButtonSettings.SetText(Localizer.Get(ButtonSettings.GetKey()));
				LabelBeginnerControls.Visible = State.GetState<JumpRaceState>().GetActiveJumper().BeginnerControls;
			}
			base.OnChildClosed(child);
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			ButtonSettings.OnClick = OnSettingsClick;
			LabelBeginnerControls.Visible = State.GetState<JumpRaceState>().GetActiveJumper().BeginnerControls;
		}

		private void ToggleSettings()
		{
			RaceOptionsState optionsState = State.GetState<RaceOptionsState>();
			// The same button opens the options panel and, while it is visible, closes it.
			if (optionsState.IsVisible())
			{
				CloseChild(optionsState);
				return;
			}
			ButtonSettings.SetText(Localizer.Get("ButtonClose"));
			AddChild(optionsState);
		}

		private void OnSettingsClick(Button button)
		{
			ToggleSettings();
		}
	}
}
