using App.Chat;
using c;

/// <summary>
/// Turns the ModeGa panel's interaction on and off as the game is hidden and shown, but only while
/// that panel reports IsVisible().
/// </summary>
public class Game : GameBaseState
{
	public override void OnGameHidden()
	{
		base.OnGameHidden();
		if (State.GetState<ModeGa>().IsVisible())
		{
			State.GetState<ModeGa>().SetInteractable(false);
		}
	}

	public override void OnGameShown()
	{
		base.OnGameShown();
		if (State.GetState<ModeGa>().IsVisible())
		{
			// Interaction is allowed while the login screen reports IsVisible(), or when contacts are not
			// set to show in game.
			State.GetState<ModeGa>().SetInteractable(State.GetState<LoginScreen>().IsVisible() || !State.GetState<ContactsPanel>().GetSettings().ShowIngame);
		}
	}
}
