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
		
		public LoginScreen.Status CurrentStatus;
		
		public static float TransitionDuration = 0.25f;
		
		public bool RosterOpen;
		
		public Magic.Gui.Unity.Controls.Text Text;
		
		public Magic.Gui.Unity.Controls.Text TextCentered;
		
		public Magic.Gui.Unity.Controls.TextInput TextInput;
		
		private bool dockedRight;
		
		private float startWidth;
		
		private float targetWidth;
		
		private float transitionProgress;
		
		private ConnectionState connection;
		
		private ChatManager chatManager;
		
		public LoginScreen()
		{
		}
		
		public override void OnDisable2()
		{
			Scheduler.A();
			base.OnDisable2();
		}
		
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			this.chatManager = State.GetState<ChatManager>();
			this.connection = State.GetState<ConnectionState>();
			base.a(GuiReader.A("StateGaNotConnected"));
			((Control)this.F()).A();
			this.ButtonToggleLeft.OnClick = (this.ButtonToggleRight.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnToggleClicked));
			this.ButtonLink.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnLinkClicked);
			this.ButtonTextInput.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnSubmitClicked);
			this.ButtonReconnect.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnReconnectClicked);
			((Control)this.F()).OP = new Action(this.OnLayoutChanged);
			float width;
			if (State.GetState<ContactsPanel>().nP)
			{
				width = this.CanvasToggleLeft.H().width + this.CanvasRoster.H().width;
			}
			else
			{
				width = this.CanvasToggleLeft.H().width;
			}
			this.targetWidth = width;
			this.startWidth = width;
			this.transitionProgress = 1f;
			this.dockedRight = false;
			this.CurrentStatus = LoginScreen.Status.AUTH_UNDEFINED;
			this.UpdateTransition(true);
		}
		
		public override void Update()
		{
			base.Update();
			if (this.F() == null)
			{
				return;
			}
			if (!this.connection.B())
			{
				this.SetStatus(LoginScreen.Status.NO_CONNECTION);
			}
			else if (!State.GetState<ProfileState>().B().IsOnline)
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
				this.SetStatus((LoginScreen.Status)this.chatManager.Authentication);
			}
			else
			{
				this.ChangeState<ContactsPanel>();
			}
			this.UpdateTransition(false);
			if (this.CurrentStatus == LoginScreen.Status.NOT_ASSOCIATED || this.CurrentStatus == LoginScreen.Status.ASSOCIATION_FAILED || this.CurrentStatus == LoginScreen.Status.WRONG_PWD)
			{
				this.ButtonTextInput.a(!string.IsNullOrEmpty(this.TextInput.c()));
			}
		}
		
		public void SetStatus(LoginScreen.Status status)
		{
			if (this.CurrentStatus == status)
			{
				return;
			}
			this.CurrentStatus = status;
			DebugLog.a(LogCat.GA, "Set status to " + this.CurrentStatus, null);
			string text;
			switch (this.CurrentStatus)
			{
			case LoginScreen.Status.NOT_ASSOCIATED:
			case LoginScreen.Status.WRONG_ASSOCIATION:
			case LoginScreen.Status.ASSOCIATION_FAILED:
			case LoginScreen.Status.WRONG_PWD:
				text = Localizer.a(this.Text.E() + "." + this.CurrentStatus, string.Empty);
				text = string.Format(text, State.GetState<ChatManager>().GetSelf().Username);
				this.Text.A(text);
				this.TextCentered.OQ = false;
				this.CanvasInput.OQ = true;
				this.CanvasNoConnection.OQ = false;
				break;
			case LoginScreen.Status.OTHER_EDITION:
			case LoginScreen.Status.VERSION_ERROR:
			case LoginScreen.Status.AUTH_UNDEFINED:
			case LoginScreen.Status.PROCESSING:
			case LoginScreen.Status.NO_GAME_USER:
			case LoginScreen.Status.NO_GA_USER:
				text = Localizer.a(this.Text.E() + "." + this.CurrentStatus, string.Empty);
				this.TextCentered.A(text);
				this.TextCentered.OQ = true;
				this.CanvasInput.OQ = false;
				this.CanvasNoConnection.OQ = false;
				break;
			case LoginScreen.Status.AUTH_SUCCESS:
				this.TextCentered.OQ = false;
				this.CanvasInput.OQ = false;
				this.CanvasNoConnection.OQ = false;
				break;
			case LoginScreen.Status.NO_CONNECTION:
				this.ButtonReconnect.OQ = (DebugLog.d() == MagicPlatform.WEBPLAYER);
				this.TextCentered.OQ = false;
				this.CanvasInput.OQ = false;
				this.CanvasNoConnection.OQ = true;
				break;
			}
		}
		
		private void OnSubmitClicked(Magic.Gui.Unity.Controls.Button button)
		{
			XmlProfile xmlProfile = State.GetState<ProfileState>().B();
			AccountState account = State.GetState<AccountState>();
			string nickname = xmlProfile.Player.Nickname;
			string accountKey = account.Dx;
			string id = account.Kf.Id;
			string password = xmlProfile.Player.Password;
			string text = DebugLog.B(this.TextInput.c());
			State.GetState<ChatManager>().RequestAuthentication(nickname, accountKey, id, password, text);
			this.TextInput.A(string.Empty);
			this.ButtonTextInput.a(false);
		}
		
		private void OnReconnectClicked(Magic.Gui.Unity.Controls.Button button)
		{
			LoginScreen.ReconnectContext context = new LoginScreen.ReconnectContext();
			context.Target = button;
			State.GetState<ConnectionState>().E();
			context.Target.a(false);
			Scheduler.A(new Action(context.Run), 2.0);
		}
		
		private void OnToggleClicked(Magic.Gui.Unity.Controls.Button button)
		{
			this.startWidth = this.startWidth * (1f - this.transitionProgress) + this.targetWidth * this.transitionProgress;
			this.targetWidth = ((this.targetWidth == this.CanvasToggleLeft.H().width) ? (this.CanvasToggleLeft.H().width + this.CanvasRoster.H().width) : this.CanvasToggleLeft.H().width);
			this.transitionProgress = 0f;
			this.CanvasRoster.OQ = true;
			base.GS = true;
			this.RosterOpen = true;
		}
		
		private void UpdateTransition(bool immediate)
		{
			if (this.transitionProgress == 1f && !immediate)
			{
				return;
			}
			if (!immediate)
			{
				this.transitionProgress = Math.Min(1f, this.transitionProgress + Time.deltaTime / TransitionDuration);
			}
			float width = this.startWidth * (1f - this.transitionProgress) + this.targetWidth * this.transitionProgress;
			float? offset = this.Canvas.k();
			if (offset != null)
			{
				this.Canvas.D(this.dockedRight ? (-this.Canvas.k().Value + width) : (((Control)this.F()).H().width - width));
			}
			if (this.transitionProgress == 1f)
			{
				this.CanvasRoster.OQ = (this.targetWidth > this.CanvasToggleLeft.H().width);
				this.CanvasToggleLeft.OQ = !this.dockedRight;
				this.CanvasToggleRight.OQ = this.dockedRight;
				base.GS = this.CanvasRoster.OQ;
				this.RosterOpen = this.CanvasRoster.OQ;
			}
		}
		
		private void OnLinkClicked(Magic.Gui.Unity.Controls.Button button)
		{
			Application.OpenURL(Localizer.a(this.ButtonLink.E() + ".URL"));
		}
		
		private void OnLayoutChanged()
		{
			this.UpdateTransition(true);
		}
		
		private sealed class ReconnectContext
		{
			internal Magic.Gui.Unity.Controls.Button Target;
			
			public ReconnectContext()
			{
			}
			
			internal void Run()
			{
				this.Target.a(true);
			}
		}
	}
}
