using System.Collections.Generic;
using B;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Chat
{
/// <summary>
/// Roster screen of the chat overlay: own picture, presence and status, the friends (with their
/// requests), search by a field and the search results. It takes LoginScreen's place while the chat is
/// authenticated and gives it back otherwise. ChatManager's Request* methods are called by what they
/// send (add, approve, decline, cancel, remove, getRoster, search, setPresence).
/// </summary>
public class ContactsPanel : State
{
	public Image ImageOwn;

	public Canvas Canvas;

	public Canvas CanvasRoster;

	public Canvas CanvasContact;

	public Canvas CanvasResult;

	public Button ButtonToggle;

	public Button ButtonPresence;

	public Button ButtonStatus;

	public Button ButtonSettings;

	public Button ButtonSearchField;

	public Button ButtonSearch;

	public Label LabelOwn;

	public TextInput TextInputStatus;

	public TextInput TextInputSearch;

	public bool nP;

	private readonly Settings settings = new Settings();

	private readonly List<Control> rows = new List<Control>();

	private List<Contact> searchResults = new List<Contact>();

	private ChatManager chatManager;

	private ConnectionState connection;

	private int searchField;

	public override void OnEnable2()
	{
		base.OnEnable2();
		chatManager = GetState<ChatManager>();
		connection = GetState<ConnectionState>();
		nP = GetState<LoginScreen>().RosterOpen;
		searchResults = new List<Contact>();
		a(GuiReader.A("StateGaContacts"));
		F().OP = Place;
		ButtonToggle.OnClick = b => Toggle();
		ButtonPresence.OnClick = b => chatManager.RequestPresence(chatManager.GetSelf().Presence == ChatManager.PresenceType.PT_AVAILABLE ? ChatManager.PresenceType.PT_AWAY : ChatManager.PresenceType.PT_AVAILABLE, TextInputStatus.c());
		ButtonStatus.OnClick = b => chatManager.RequestPresence(chatManager.GetSelf().Presence, TextInputStatus.c());
		ButtonSettings.OnClick = b => AddChild<SettingsPanel>();
		ButtonSearchField.OnClick = b => searchField++;
		ButtonSearch.OnClick = b => chatManager.RequestSendMessage(TextInputSearch.c(), FieldName());
		CanvasContact.OQ = false;
		CanvasResult.OQ = false;
		rows.Clear();
		if (Authenticated())
		{
			chatManager.RequestGroups();
			TextInputStatus.A(chatManager.GetSelf().Group);
		}
		Refresh();
	}

	public override void Update()
	{
		base.Update();
		if (!Authenticated())
		{
			if (GetState<LoginScreen>().h())
			{
				J();
			}
			else
			{
				ChangeState<LoginScreen>();
			}
			return;
		}
		bool profile = chatManager.ConsumeProfileUpdated();
		if (chatManager.ConsumeListChanged() || profile)
		{
			Refresh();
		}
		string field = FieldName();
		ButtonSearchField.A(field ?? string.Empty);
		ButtonSearch.a(field != null);
	}

	public Settings B()
	{
		return settings;
	}

	/// <summary>Shows search results.</summary>
	public void A(List<Contact> results)
	{
		searchResults = results;
		Refresh();
	}

	private bool Authenticated()
	{
		return connection.B() && chatManager.HasNickname() && chatManager.Authentication == ChatManager.AuthStatus.AUTH_SUCCESS && chatManager.GetSelf() != null;
	}

	private string FieldName()
	{
		List<string> names = chatManager.GetGroupNames();
		return names == null || names.Count == 0 ? null : names[searchField % names.Count];
	}

	private void Toggle()
	{
		nP = !nP;
		Place();
	}

	/// <summary>Open: the whole panel shows at the right edge; closed: only the toggle.</summary>
	private void Place()
	{
		CanvasRoster.OQ = nP;
		Canvas.D(F().H().width - (nP ? Canvas.H().width : ButtonToggle.H().width));
	}

	private void Refresh()
	{
		foreach (Control row in rows)
		{
			row.M();
		}
		rows.Clear();
		Contact self = chatManager.GetSelf();
		if (self != null)
		{
			ImageOwn.A(self.Avatar.Picture);
			LabelOwn.A(self.DisplayName);
			ButtonPresence.A(Localizer.a("GA." + self.Presence));
		}
		List<Contact> friends = chatManager.Friends;
		for (int i = 0; i < friends.Count && i < 8; i++)
		{
			Control row = Row(CanvasContact, i);
			Contact contact = friends[i];
			string name = contact.Username;
			bool requesting = contact.Subscription == ChatManager.SubscriptionStatus.IS_REQUESTING_FRIENDSHIP;
			row.GetControlById<Image>("ImageAvatar").A(contact.Avatar.Picture);
			Button chat = row.GetControlById<Button>("ButtonName");
			chat.A(contact.DisplayName + (contact.IsHidden ? " *" : string.Empty));
			chat.a(contact.Subscription == ChatManager.SubscriptionStatus.IS_FRIEND);
			chat.OnClick = b => GetState<ChatPanel>().A(name);
			row.GetControlById<Label>("LabelStatus").A(contact.Group ?? Localizer.a("GA." + contact.Presence));
			Button approve = row.GetControlById<Button>("ButtonApprove");
			approve.OQ = requesting;
			approve.OnClick = b => chatManager.RequestRegistration(name);
			Button decline = row.GetControlById<Button>("ButtonDecline");
			decline.OQ = requesting;
			decline.OnClick = b => chatManager.RequestAvatar(name);
			Button remove = row.GetControlById<Button>("ButtonRemove");
			remove.OQ = !requesting;
			if (contact.Subscription == ChatManager.SubscriptionStatus.FRIENDSHIP_REQUESTED)
			{
				remove.OnClick = b => chatManager.RequestUserData(name);
			}
			else
			{
				remove.OnClick = b => chatManager.RequestRemoveFriend(name);
			}
		}
		for (int i = 0; i < searchResults.Count && i < 4; i++)
		{
			Control row = Row(CanvasResult, i);
			Contact contact = searchResults[i];
			string name = contact.Username;
			row.GetControlById<Label>("LabelResult").A(contact.DisplayName + " (" + name + ")");
			Button add = row.GetControlById<Button>("ButtonAdd");
			add.OQ = contact.Subscription == ChatManager.SubscriptionStatus.NO_FRIEND || contact.Subscription == ChatManager.SubscriptionStatus.FRIENDSHIP_REMOVED || contact.Subscription == ChatManager.SubscriptionStatus.FRIENDSHIP_DECLINED;
			add.OnClick = b => chatManager.RequestLogin(name);
		}
		F().A();
	}

	/// <summary>A copy of the template row, placed index rows below it.</summary>
	private Control Row(Control template, int index)
	{
		Control row = template.B(true);
		row.OQ = true;
		row.c(template.L().yMax - template.g().L().y + index * template.L().height);
		template.g().A(row);
		rows.Add(row);
		return row;
	}

	public class Settings
	{
		public bool ShowIngame;
	}
}
}
