using System.Collections.Generic;
using B;

namespace App.Ads
{
// Upload of the stored ad exposure and jump data.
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

// Receives the command of each finished send.
public class DigaResultState : State
{
	public void A(DigaCommand command)
	{
		DebugLog.a(LogCat.DIGA, command == null ? "no DIGA command" : command.E() ? "DIGA send failed" : "DIGA send done");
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
