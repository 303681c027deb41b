/*
 * Drives the chat login panel. Each frame, Update checks the connection, the game profile's online
 * flag and ChatManager's authentication state. It picks a Status and hands it to SetStatus, which
 * swaps localized text and shows the input, centered-message or no-connection canvas; once
 * authentication succeeds it switches to ContactsPanel. Separately, a docked strip slides between
 * a narrow toggle width and a toggle-plus-roster width, tracked by startWidth, targetWidth and
 * transitionProgress, which OnToggleClicked resets and UpdateTransition advances. OnLateEnable
 * must run first, since it resolves ChatManager and ConnectionState, wires the button callbacks
 * and snaps the strip into place.
 */
using System;
using B;
using C;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace App.Chat
{
	public class LoginScreen : State
	{
		/// <summary>
		/// Update casts a ChatManager.AuthStatus straight to Status, so the numbers here decide
		/// which status each authentication value becomes.
		/// </summary>
		public enum Status : int
		{
			NOT_ASSOCIATED = 0,
			WRONG_ASSOCIATION = 1,
			ASSOCIATION_FAILED = 2,
			WRONG_PWD = 3,
			OTHER_EDITION = 4,
			VERSION_ERROR = 5,
			AUTH_SUCCESS = 6,
			AUTH_UNDEFINED = 7,
			PROCESSING = 8,
			NO_CONNECTION = 9,
			NO_GAME_USER = 10,
			NO_GA_USER = 11,
		}
		
		public Magic.Gui.Unity.Controls.Button ButtonLink;
		
		public Magic.Gui.Unity.Controls.Button ButtonReconnect;
		
		public Magic.Gui.Unity.Controls.Button ButtonTextInput;
		
		public Magic.Gui.Unity.Controls.Button ButtonToggleLeft;
		
		public Magic.Gui.Unity.Controls.Button ButtonToggleRight;
		
		public Magic.Gui.Unity.Controls.Canvas Canvas;
		
		public Magic.Gui.Unity.Controls.Canvas CanvasInput;
		
		public Magic.Gui.Unity.Controls.Canvas CanvasNoConnection;
		
		public Magic.Gui.Unity.Controls.Canvas CanvasRoster;
		
		public Magic.Gui.Unity.Controls.Canvas CanvasToggleLeft;
		
		public Magic.Gui.Unity.Controls.Canvas CanvasToggleRight;
		
		/// <summary>
		/// Holds the last status applied by SetStatus. Comparing against it lets SetStatus be
		/// called every frame while only touching controls when the status changes.
		/// </summary>
		public LoginScreen.Status CurrentStatus;
		
		public static float TransitionDuration = 0.25f;
		
		public bool RosterOpen;
		
		public Magic.Gui.Unity.Controls.Text Text;
		
		public Magic.Gui.Unity.Controls.Text TextCentered;
		
		public Magic.Gui.Unity.Controls.TextInput TextInput;
		
		/// <summary>
		/// When true, the strip is placed from the canvas's own width instead of from the parent's
		/// right edge. OnLateEnable sets it false, and nothing in this class sets it true.
		/// </summary>
		private bool dockedRight;
		
		private float startWidth;
		
		private float targetWidth;
		
		/// <summary>
		/// Runs from 0 to 1, with width = startWidth*(1-p) + targetWidth*p. A value of 1 means the
		/// slide is finished.
		/// </summary>
		private float transitionProgress;
		
		private ConnectionState connection;
		
		private ChatManager chatManager;
		
		public LoginScreen()
		{
		}
		
		public override void OnDisable2()
		{
			// OnReconnectClicked queues its delayed re-enable on this same Scheduler, and
			// CancelAll is called here before the base teardown.
			Scheduler.CancelAll();
			base.OnDisable2();
		}
		
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			// The shared states are looked up once per enable, and Update relies on both being
			// set.
			this.chatManager = State.GetState<ChatManager>();
			this.connection = State.GetState<ConnectionState>();
			base.ApplyLayout(GuiReader.Read("StateGaNotConnected"));
			this.FindControl().PerformLayout();
			// Both toggle buttons share one handler, which flips between the collapsed width and
			// the roster width.
			this.ButtonToggleLeft.OnClick = (this.ButtonToggleRight.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnToggleClicked));
			this.ButtonLink.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnLinkClicked);
			this.ButtonTextInput.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnSubmitClicked);
			this.ButtonReconnect.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnReconnectClicked);
			this.FindControl().OnLayout = new Action(this.OnLayoutChanged);
			float width;
			// The starting width follows ContactsPanel's roster state. For example, a toggle 40
			// wide plus a roster 200 wide gives 240.
			if (State.GetState<ContactsPanel>().RosterOpen)
			{
				width = this.CanvasToggleLeft.GetRect().width + this.CanvasRoster.GetRect().width;
			}
			else
			{
				width = this.CanvasToggleLeft.GetRect().width;
			}
			this.targetWidth = width;
			this.startWidth = width;
			// Progress 1 with start equal to target means no slide. The immediate update below
			// only places the canvas and sets roster and toggle visibility.
			this.transitionProgress = 1f;
			this.dockedRight = false;
			// Assigned directly rather than through SetStatus, so no text or canvas visibility
			// changes here. The first Update that picks a different status applies them.
			this.CurrentStatus = LoginScreen.Status.AUTH_UNDEFINED;
			this.UpdateTransition(true);
		}
		
		public override void Update()
		{
			base.Update();
			// Skips all checks while FindControl finds no control.
			if (this.FindControl() == null)
			{
				return;
			}
			// Checks run in priority order and the first failing one wins: no connection, then a
			// profile that is not online, a version error, a missing nickname, and finally any
			// non-success authentication value.
			if (!this.connection.IsConnected())
			{
				this.SetStatus(LoginScreen.Status.NO_CONNECTION);
			}
			else if (!State.GetState<ProfileState>().GetProfile().IsOnline)
			{
				this.SetStatus(LoginScreen.Status.NO_GAME_USER);
			}
			else if (this.chatManager.Authentication == ChatManager.AuthStatus.VERSION_ERROR)
			{
				this.SetStatus(LoginScreen.Status.VERSION_ERROR);
			}
			else if (!this.chatManager.HasNickname())
			{
				this.SetStatus(LoginScreen.Status.NO_GA_USER);
			}
			else if (this.chatManager.Authentication != ChatManager.AuthStatus.AUTH_SUCCESS)
			{
				// The cast maps by underlying number, so an AuthStatus worth 3 becomes WRONG_PWD.
				this.SetStatus((LoginScreen.Status)this.chatManager.Authentication);
			}
			else
			{
				// Authentication succeeded, so this screen hands over to ContactsPanel.
				this.ChangeState<ContactsPanel>();
			}
			this.UpdateTransition(false);
			// In these three statuses the input canvas is shown, and the submit button is enabled
			// only while the input box holds text.
			if (this.CurrentStatus == LoginScreen.Status.NOT_ASSOCIATED || this.CurrentStatus == LoginScreen.Status.ASSOCIATION_FAILED || this.CurrentStatus == LoginScreen.Status.WRONG_PWD)
			{
				this.ButtonTextInput.SetEnabled(!string.IsNullOrEmpty(this.TextInput.GetText()));
			}
		}
		
		public void SetStatus(LoginScreen.Status status)
		{
			// When the status is unchanged, return without logging or touching controls, which
			// keeps the per-frame call from Update cheap.
			if (this.CurrentStatus == status)
			{
				return;
			}
			this.CurrentStatus = status;
			DebugLog.Log(LogCat.GA, "Set status to " + this.CurrentStatus, null);
			string text;
			switch (this.CurrentStatus)
			{
			case LoginScreen.Status.NOT_ASSOCIATED:
			case LoginScreen.Status.WRONG_ASSOCIATION:
			case LoginScreen.Status.ASSOCIATION_FAILED:
			case LoginScreen.Status.WRONG_PWD:
				// The localization key is the Text control's key plus a dot and the enum name. A
				// key K with WRONG_PWD looks up K.WRONG_PWD.
				text = Localizer.Get(this.Text.GetKey() + "." + this.CurrentStatus, string.Empty);
				// The looked-up text is a format string whose {0} receives the user's own Username
				// from ChatManager.
				text = string.Format(text, State.GetState<ChatManager>().GetSelf().Username);
				this.Text.SetText(text);
				this.TextCentered.Visible = false;
				this.CanvasInput.Visible = true;
				this.CanvasNoConnection.Visible = false;
				break;
			case LoginScreen.Status.OTHER_EDITION:
			case LoginScreen.Status.VERSION_ERROR:
			case LoginScreen.Status.AUTH_UNDEFINED:
			case LoginScreen.Status.PROCESSING:
			case LoginScreen.Status.NO_GAME_USER:
			case LoginScreen.Status.NO_GA_USER:
				// These statuses show a single message in TextCentered and hide the password
				// input.
				text = Localizer.Get(this.Text.GetKey() + "." + this.CurrentStatus, string.Empty);
				this.TextCentered.SetText(text);
				this.TextCentered.Visible = true;
				this.CanvasInput.Visible = false;
				this.CanvasNoConnection.Visible = false;
				break;
			case LoginScreen.Status.AUTH_SUCCESS:
				this.TextCentered.Visible = false;
				this.CanvasInput.Visible = false;
				this.CanvasNoConnection.Visible = false;
				break;
			case LoginScreen.Status.NO_CONNECTION:
				// The reconnect button is offered only when the platform is WEBPLAYER.
				this.ButtonReconnect.Visible = (DebugLog.GetPlatform() == MagicPlatform.WEBPLAYER);
				this.TextCentered.Visible = false;
				this.CanvasInput.Visible = false;
				this.CanvasNoConnection.Visible = true;
				break;
			}
		}
		
		private void OnSubmitClicked(Magic.Gui.Unity.Controls.Button button)
		{
			// Sends four values to ChatManager.RequestAuthentication: the profile's stored
			// nickname and password, the account key and edition id, and the typed text after
			// DebugLog.HashPassword.
			XmlProfile xmlProfile = State.GetState<ProfileState>().GetProfile();
			AccountState account = State.GetState<AccountState>();
			string nickname = xmlProfile.Player.Nickname;
			string accountKey = account.AccountKey;
			string id = account.Edition.Id;
			string password = xmlProfile.Player.Password;
			string text = DebugLog.HashPassword(this.TextInput.GetText());
			State.GetState<ChatManager>().RequestAuthentication(nickname, accountKey, id, password, text);
			// Clearing the box and disabling the button blocks a second submit. Update enables the
			// button again once text is typed in a status that shows the input.
			this.TextInput.SetText(string.Empty);
			this.ButtonTextInput.SetEnabled(false);
		}
		
		private void OnReconnectClicked(Magic.Gui.Unity.Controls.Button button)
		{
			// The context object carries the clicked button into the delayed callback.
			LoginScreen.ReconnectContext context = new LoginScreen.ReconnectContext();
			context.Target = button;
			State.GetState<ConnectionState>().Reconnect();
			// The button stays disabled until the scheduled Run re-enables it, with 2.0 passed as
			// the delay to Scheduler.Schedule.
			context.Target.SetEnabled(false);
			Scheduler.Schedule(new Action(context.Run), 2.0);
		}
		
		private void OnToggleClicked(Magic.Gui.Unity.Controls.Button button)
		{
			// Restarts from the width currently shown, so reversing mid-slide has no jump. Start
			// 40 and target 240 at progress 0.5 give a new start of 140.
			this.startWidth = this.startWidth * (1f - this.transitionProgress) + this.targetWidth * this.transitionProgress;
			// The target flips between the toggle width and the toggle-plus-roster width, decided
			// by exact comparison with the toggle width.
			this.targetWidth = ((this.targetWidth == this.CanvasToggleLeft.GetRect().width) ? (this.CanvasToggleLeft.GetRect().width + this.CanvasRoster.GetRect().width) : this.CanvasToggleLeft.GetRect().width);
			this.transitionProgress = 0f;
			// The roster is shown and the panel made modal at once. UpdateTransition resets both
			// from targetWidth when the slide ends.
			this.CanvasRoster.Visible = true;
			base.IsModal = true;
			this.RosterOpen = true;
		}
		
		private void UpdateTransition(bool immediate)
		{
			// Non-immediate calls after the slide ends do nothing. Immediate calls always
			// reposition, even at progress 1.
			if (this.transitionProgress == 1f && !immediate)
			{
				return;
			}
			if (!immediate)
			{
				// Progress grows by frame time divided by TransitionDuration and is clamped to 1.
				// With 0.25 and 0.05-second frames, the slide takes five frames.
				this.transitionProgress = Math.Min(1f, this.transitionProgress + Time.deltaTime / TransitionDuration);
			}
			float width = this.startWidth * (1f - this.transitionProgress) + this.targetWidth * this.transitionProgress;
			float? offset = this.Canvas.GetWidth();
			if (offset != null)
			{
				// Undocked, the canvas's left edge sits width pixels in from the parent's right
				// edge, so parent 1000 and width 140 give x 860. Docked right, the canvas is
				// pulled left so its right edge lands at x = width.
				this.Canvas.SetX(this.dockedRight ? (-this.Canvas.GetWidth().Value + width) : (this.FindControl().GetRect().width - width));
			}
			// At the end of a slide, roster visibility, modality and RosterOpen all follow whether
			// the target is wider than the toggle strip.
			if (this.transitionProgress == 1f)
			{
				this.CanvasRoster.Visible = (this.targetWidth > this.CanvasToggleLeft.GetRect().width);
				this.CanvasToggleLeft.Visible = !this.dockedRight;
				this.CanvasToggleRight.Visible = this.dockedRight;
				base.IsModal = this.CanvasRoster.Visible;
				this.RosterOpen = this.CanvasRoster.Visible;
			}
		}
		
		private void OnLinkClicked(Magic.Gui.Unity.Controls.Button button)
		{
			// The link target is read from localization under the link button's key plus ".URL".
			Application.OpenURL(Localizer.Get(this.ButtonLink.GetKey() + ".URL"));
		}
		
		private void OnLayoutChanged()
		{
			// A layout change moves the parent's edges, so the canvas is placed again at once
			// without advancing the slide.
			this.UpdateTransition(true);
		}
		
		/// <summary>
		/// Holds the reconnect button for the scheduled callback, which re-enables it.
		/// </summary>
		private sealed class ReconnectContext
		{
			internal Magic.Gui.Unity.Controls.Button Target;
			
			public ReconnectContext()
			{
			}
			
			internal void Run()
			{
				this.Target.SetEnabled(true);
			}
		}
	}
}
