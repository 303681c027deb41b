/*
 * Collects server commands in a queue. On enable, it moves that queue into the current batch and
 * sends the commands one at a time as WWW posts to the edition's game server. Update waits for
 * each request to finish, lets the command parse the reply, updates the session after a login,
 * notifies the command's owner and sends the next command. If the batch needs a session and none
 * exists, a login built from the stored profile is sent first. At the end a failure shows a
 * message with an OK button unless Silent is set; otherwise the dialog closes. Commands added
 * during a run wait for the next enable.
 */
using System.Collections.Generic;
using System.Text;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace C
{
/// <summary>
/// Modal state that sends its queued commands in order to the game server and closes when all
/// have answered. Results (GetCommand, HasFailed, HasError, HasLogin, HasRegistration) describe
/// only the last run.
/// </summary>
public class CommandDialog : State
{
	public Text Text;

	public Button ButtonOk;

	public bool Silent;

	public string ProgressText;

	private List<CommandBase> queue = new List<CommandBase>();

	private List<CommandBase> lastRun = new List<CommandBase>();

	/// <summary>
	/// Commands in this set are sent without a session key.
	/// </summary>
	private HashSet<CommandBase> anonymous = new HashSet<CommandBase>();

	/// <summary>
	/// Kept across runs; each login reply sets it or clears it.
	/// </summary>
	private d.FacebookSession session;

	/// <summary>
	/// Position in lastRun of the next command to send.
	/// </summary>
	private int index;

	private WWW request;

	private bool autoLogin;

	private CommandBase sending;

	public void AddCommand(CommandBase command)
	{
		queue.Add(command);
	}

	public void AddAnonymousCommand(CommandBase command)
	{
		anonymous.Add(command);
		queue.Add(command);
	}

	public void AddLogin(string nickname, string passwordHash)
	{
		AddCommand(new LoginCommand(nickname, passwordHash, null));
	}

	public void AddSocialLogin(string socialId)
	{
		AddCommand(new LoginCommand(null, null, socialId));
	}

	internal bool Pending
	{
		get
		{
			return queue.Count > 0;
		}
	}

	public d.FacebookSession GetSession()
	{
		return session;
	}

	public T GetCommand<T>() where T : CommandBase
	{
		foreach (CommandBase command in lastRun)
		{
			if (command is T)
			{
				return (T)command;
			}
		}
		return null;
	}

	public bool HasFailed()
	{
		// A batch also fails when the automatic login produced no session, even if every command
		// in it succeeded.
		return lastRun.Exists(c => c.HasFailed()) || (autoLogin && session == null);
	}

	public bool HasError()
	{
		return lastRun.Exists(c => c.Error);
	}

	public bool HasLogin()
	{
		return GetCommand<LoginCommand>() != null;
	}

	public bool HasRegistration()
	{
		return GetCommand<ScoreSubmission>() != null;
	}

	public override void OnEnable2()
	{
		base.OnEnable2();
		IsModal = true;
		// The queued commands become this run's batch, and a fresh list collects commands added
		// while it runs.
		lastRun = queue;
		queue = new List<CommandBase>();
		index = 0;
		request = null;
		autoLogin = false;
		ApplyLayout(Magic.Gui.Unity.Reader.GuiReader.Read("StateCommandDialog"));
		if (ProgressText != null)
		{
			Text.SetText(ProgressText);
		}
		ButtonOk.Visible = false;
		ButtonOk.OnClick = b => Close();
		XmlProfile profile = GetState<ProfileState>().GetProfile();
		// The automatic login runs only with no session, no explicit login in the batch, a
		// non-default profile and at least one command that is not anonymous.
		if (session == null && !HasLogin() && !profile.IsDefaultProfile && lastRun.Exists(c => !anonymous.Contains(c)))
		{
			autoLogin = true;
			// This login is not part of lastRun, so GetCommand and HasLogin do not see it. index
			// stays 0, so the reply's Next call then starts the batch.
			Send(new LoginCommand(profile.Player.Nickname, profile.Player.Password, profile.Player.SocialId));
		}
		else
		{
			Next();
		}
	}

	public override void OnDisable2()
	{
		request = null;
		Silent = false;
		ProgressText = null;
		// Drops the anonymous marks of commands that have been sent and keeps those still queued
		// for the next run.
		anonymous.RemoveWhere(c => !queue.Contains(c));
		base.OnDisable2();
	}

	public override void Update()
	{
		base.Update();
		// Does nothing while idle or while a request is still in flight.
		if (request == null || !request.isDone)
		{
			return;
		}
		CommandBase command = sending;
		WWW done = request;
		// Cleared before the callbacks so that a finished request is handled only once, and so
		// that Next can start a new one.
		request = null;
		// After a transport error no text is passed; Reply then marks the command failed and in
		// error.
		command.Reply(done.error == null ? done.text : null, done.error);
		LoginCommand login = command as LoginCommand;
		if (login != null)
		{
			// A failed login also clears an earlier session, so the commands after it go out
			// without a key.
			session = login.HasFailed() ? null : login.Session;
		}
		if (command.Owner != null)
		{
			command.Owner.HandleCommandResult(command);
		}
		Next();
	}

	private void Next()
	{
		if (index < lastRun.Count)
		{
			Send(lastRun[index++]);
			return;
		}
		if (HasFailed() && !Silent)
		{
			// Shows the first failed command that carries a server message, or else the localized
			// generic error.
			CommandBase failed = lastRun.Find(c => c.HasFailed() && c.Message != null);
			Text.SetText(failed != null ? failed.Message : global::B.Localizer.Get("StateCommandDialog.Error"));
			ButtonOk.Visible = true;
			return;
		}
		Close();
	}

	private void Send(CommandBase command)
	{
		LoginCommand login = command as LoginCommand;
		if (login != null)
		{
			// The language is taken from the user config at send time.
			login.Language = GetState<c.UserConfigState>().GetConfig().Language;
		}
		sending = command;
		// Anonymous commands, and any command sent while there is no session, get no session
		// attribute.
		string key = anonymous.Contains(command) || session == null ? null : session.Key;
		request = new WWW(ConfigApp.Get<XmlAppSectionEditions>().GameServer, Encoding.UTF8.GetBytes(command.Request(key)));
	}
}
}
