namespace SkiJumping
{
	public class FacebookStartup : Game
	{
		public override void Awake()
		{
			base.Awake();
			// The bridge must be initialised with the app id before any other plugin call.
			State.GetState<FacebookBridge>().Init("YOUR_FACEBOOK_APP_ID");
		}
	}
}
