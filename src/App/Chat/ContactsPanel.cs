using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Chat
{
// Roster screen of the chat overlay.
public class ContactsPanel : State
{
	public Image ImageOwn;

	public bool nP;

	private readonly Settings settings = new Settings();

	private List<Contact> searchResults = new List<Contact>();

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		a(GuiReader.A("StateGaContacts"));
	}

	public Settings B()
	{
		return settings;
	}

	public void A(List<Contact> results)
	{
		searchResults = results;
	}

	public class Settings
	{
		public bool ShowIngame;
	}
}
}
