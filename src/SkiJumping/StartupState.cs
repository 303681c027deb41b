/*
 * Startup menu that, after base late-enable, opens the license prompt until acceptance is
 * recorded.
 */
namespace SkiJumping
{
	public class StartupState : DressCustomizeMenu
	{
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			XmlGameUserConfig config = (XmlGameUserConfig)GetState<global::c.UserConfigState>().GetConfig();
			if (!config.AcceptedLicense)
			{
				AddChild<LicenseState>();
			}
		}
	}
}
