namespace c
{
/// <summary>
/// Connection check: asks the game server once; lM tells whether it answered.
/// </summary>
public class cB : State
{
	private class Ping : CommandBase
	{
		public Ping() : base(null, "ping")
		{
		}
	}

	public bool lM;

	public override void OnEnable2()
	{
		base.OnEnable2();
		lM = false;
		C.CommandDialog dialog = GetState<C.CommandDialog>();
		dialog.a(new Ping());
		dialog.LZ = true;
		AddChild(dialog);
	}

	public override void OnChildClosed(ControlNode child)
	{
		base.OnChildClosed(child);
		C.CommandDialog dialog = child as C.CommandDialog;
		if (dialog != null)
		{
			lM = !dialog.E();
			J();
		}
	}
}
}
