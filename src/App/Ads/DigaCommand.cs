using System.Collections.Generic;
using B;

namespace App.Ads
{
/// <summary>
/// Upload of the stored ad exposure and jump data.
/// </summary>
public class DigaCommand : CommandBase
{
	public string Player;

	public string Device;

	public List<DigaAdRecord> Ads;

	public List<DigaJump> Jumps;

	public DigaCommand(State owner) : base(owner, "digaData")
	{
	}
}

/// <summary>
/// Receives the command of each finished send.
/// </summary>
public class DigaResultState : State
{
	public void ReceiveResult(DigaCommand command)
	{
		DebugLog.Log(LogCat.DIGA, command == null ? "no DIGA command" : command.HasFailed() ? "DIGA send failed" : "DIGA send done");
	}
}

public class DigaCompletedEvent
{
}

public class DigaFailedEvent
{
}

public class DigaCancelledEvent
{
}

public class DigaTimeoutEvent
{
}
}
