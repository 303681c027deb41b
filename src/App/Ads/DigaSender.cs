using System.Text;
using UnityEngine;

namespace App.Ads
{
public interface IDigaTransport
{
	void Send(DigaCommand command);

	DigaCommand GetCommand();
}

/// <summary>
/// Builds the HTTP request of a DIGA command for the ad-data server (the game server); without a
/// login the command goes without a session.
/// </summary>
public class DigaRequestFactory
{
	public DigaRequestFactory(Telemetry owner)
	{
	}

	public WWW CreateRequest(DigaCommand command, string session)
	{
		return new WWW(ConfigApp.Get<XmlAppSectionEditions>().AdServer, Encoding.UTF8.GetBytes(command.Request(string.IsNullOrEmpty(session) ? null : session)));
	}
}

/// <summary>
/// Sends one DIGA command and, when it ends, tells its owner and broadcasts the outcome event.
/// </summary>
public class DigaSender : IDigaTransport
{
	private const double POLL_SECONDS = 0.1;

	private const int POLL_COUNT = 300;

	private readonly DigaRequestFactory factory;

	private readonly string session;

	private DigaCommand command;

	private WWW request;

	public DigaSender(DigaRequestFactory factory, string session, int unused)
	{
		this.factory = factory;
		this.session = session;
	}

	public void Cancel()
	{
		request = null;
	}

	// Always called with false; there is nothing to switch.
	public void A(bool value)
	{
	}

	void IDigaTransport.Send(DigaCommand command)
	{
		this.command = command;
		WWW sent = request = factory.CreateRequest(command, session);
		bool over = false;
		Scheduler.Schedule(tick => over = over || Poll(sent, tick), POLL_SECONDS, POLL_SECONDS, POLL_COUNT);
	}

	DigaCommand IDigaTransport.GetCommand()
	{
		return command;
	}

	// True once the send has ended: answered, timed out, or stopped by Cancel() (cancelled unless a new
	// send replaced it).
	private bool Poll(WWW sent, int tick)
	{
		if (request != sent)
		{
			if (request == null)
			{
				ControlNode.Broadcast(new DigaCancelledEvent(), true);
			}
			return true;
		}
		if (!sent.isDone && tick < POLL_COUNT - 1)
		{
			return false;
		}
		request = null;
		command.Reply(sent.isDone && sent.error == null ? sent.text : null, sent.isDone ? sent.error : "timeout");
		if (command.Owner != null)
		{
			command.Owner.HandleCommandResult(command);
		}
		ControlNode.Broadcast(!sent.isDone ? new DigaTimeoutEvent() : command.HasFailed() ? new DigaFailedEvent() : new DigaCompletedEvent(), true);
		return true;
	}
}
}
