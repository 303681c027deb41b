namespace c
{
/// <summary>Leaves the race mode for the menu mode.</summary>
public class MenuState : State
{
	public void Open()
	{
		State.GetState<RaceModeState>().ChangeState<ModeMenu>();
	}
}
}
