using System.Collections.Generic;
using System.Text;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace C
{
/// <summary>
/// Modal state that sends its queued commands in order to the game server and closes when all
/// have answered. Results (GetCommand, e, E, f, G) describe only the last run.
/// </summary>
public class CommandDialog : State
{
	public Text Text;

	public Button ButtonOk;

	public bool LZ;

	public string Ly;

	private List<CommandBase> queue = new List<CommandBase>();

	private List<CommandBase> run = new List<CommandBase>();

	private HashSet<CommandBase> anonymous = new HashSet<CommandBase>();

	private d.FacebookSession session;

	private int index;

	private WWW request;

	private bool autoLogin;

	private CommandBase sending;

	public void A(CommandBase command)
	{
		queue.Add(command);
	}

	public void a(CommandBase command)
	{
		anonymous.Add(command);
		queue.Add(command);
	}

	public void A(string nickname, string passwordHash)
	{
		A(new LoginCommand(nickname, passwordHash, null));
	}

	public void B(string socialId)
	{
		A(new LoginCommand(null, null, socialId));
	}

	internal bool Pending
	{
		get
		{
			return queue.Count > 0;
		}
	}

	public new d.FacebookSession F()
	{
		return session;
	}

	public T GetCommand<T>() where T : CommandBase
	{
		foreach (CommandBase command in run)
		{
			if (command is T)
			{
				return (T)command;
			}
		}
		return null;
	}

	public bool e()
	{
		return run.Exists(c => c.E()) || (autoLogin && session == null);
	}

	public bool E()
	{
		return run.Exists(c => c.Error);
	}

	public bool f()
	{
		return GetCommand<LoginCommand>() != null;
	}

	public bool G()
	{
		return GetCommand<ScoreSubmission>() != null;
	}

	public override void OnEnable2()
	{
		base.OnEnable2();
		GS = true;
		run = queue;
		queue = new List<CommandBase>();
		index = 0;
		request = null;
		autoLogin = false;
		a(Magic.Gui.Unity.Reader.GuiReader.A("StateCommandDialog"));
		if (Ly != null)
		{
			Text.A(Ly);
		}
		ButtonOk.OQ = false;
		ButtonOk.OnClick = b => J();
		XmlProfile profile = GetState<ProfileState>().B();
		if (session == null && !f() && !profile.IsDefaultProfile && run.Exists(c => !anonymous.Contains(c)))
		{
			autoLogin = true;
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
		LZ = false;
		Ly = null;
		anonymous.RemoveWhere(c => !queue.Contains(c));
		base.OnDisable2();
	}

	public override void Update()
	{
		base.Update();
		if (request == null || !request.isDone)
		{
			return;
		}
		CommandBase command = sending;
		WWW done = request;
		request = null;
		command.Reply(done.error == null ? done.text : null, done.error);
		LoginCommand login = command as LoginCommand;
		if (login != null)
		{
			session = login.E() ? null : login.Session;
		}
		if (command.Owner != null)
		{
			command.Owner.HandleCommandResult(command);
		}
		Next();
	}

	private void Next()
	{
		if (index < run.Count)
		{
			Send(run[index++]);
			return;
		}
		if (e() && !LZ)
		{
			CommandBase failed = run.Find(c => c.E() && c.Message != null);
			Text.A(failed != null ? failed.Message : global::B.Localizer.a("StateCommandDialog.Error"));
			ButtonOk.OQ = true;
			return;
		}
		J();
	}

	private void Send(CommandBase command)
	{
		LoginCommand login = command as LoginCommand;
		if (login != null)
		{
			login.Language = GetState<c.UserConfigState>().B().Language;
		}
		sending = command;
		string key = anonymous.Contains(command) || session == null ? null : session.Key;
		string url = ConfigApp.Get<XmlAppSectionEditions>().GameServer;
		request = new WWW(url, Encoding.UTF8.GetBytes(command.Request(key)));
	}
}
}
