namespace c
{
/// <summary>
/// Connection check: asks the game server once; Connected tells whether it answered.
/// </summary>
public class ConnectionCheckState : State
{
	private class Ping : CommandBase
	{
		public Ping() : base(null, "ping")
		{
		}
	}

	public bool Connected;

	public override void OnEnable2()
	{
		base.OnEnable2();
		Connected = false;
		C.CommandDialog dialog = GetState<C.CommandDialog>();
		dialog.AddAnonymousCommand(new Ping());
		dialog.Silent = true;
		AddChild(dialog);
	}

	public override void OnChildClosed(ControlNode child)
	{
		base.OnChildClosed(child);
		C.CommandDialog dialog = child as C.CommandDialog;
		if (dialog != null)
		{
			Connected = !dialog.HasError();
			Close();
		}
	}
}
}
