/*
 * Draws the chat roster and keeps it in step with ChatManager. OnEnable2 reads the layout, wires
 * the buttons and builds the rows. Update then redraws whenever ChatManager reports a changed list
 * or profile, and hands control back to LoginScreen as soon as any authentication condition fails.
 * Friend and search-result rows are copies of hidden template canvases; each Refresh discards the
 * previous copies and makes new ones.
 */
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

	public bool RosterOpen;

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
		// The open or closed state of the roster carries over from LoginScreen.
		RosterOpen = GetState<LoginScreen>().RosterOpen;
		searchResults = new List<Contact>();
		ApplyLayout(GuiReader.Read("StateGaContacts"));
		// Place runs on every layout pass, so the panel stays against the right edge when sizes
		// change.
		FindControl().OnLayout = Place;
		ButtonToggle.OnClick = b => Toggle();
		// Available switches to away; any other presence switches to available. The status text
		// goes along in both cases.
		ButtonPresence.OnClick = b => chatManager.RequestPresence(chatManager.GetSelf().Presence == ChatManager.PresenceType.PT_AVAILABLE ? ChatManager.PresenceType.PT_AWAY : ChatManager.PresenceType.PT_AVAILABLE, TextInputStatus.GetText());
		ButtonStatus.OnClick = b => chatManager.RequestPresence(chatManager.GetSelf().Presence, TextInputStatus.GetText());
		ButtonSettings.OnClick = b => AddChild<SettingsPanel>();
		ButtonSearchField.OnClick = b => searchField++;
		ButtonSearch.OnClick = b => chatManager.RequestSendMessage(TextInputSearch.GetText(), FieldName());
		// The templates stay hidden; only the copies made by Row are shown.
		CanvasContact.Visible = false;
		CanvasResult.Visible = false;
		rows.Clear();
		if (Authenticated())
		{
			chatManager.RequestGroups();
			TextInputStatus.SetText(chatManager.GetSelf().Group);
		}
		Refresh();
	}

	public override void Update()
	{
		base.Update();
		if (!Authenticated())
		{
			// Leaves the panel when LoginScreen is already up, and otherwise switches to it.
			if (GetState<LoginScreen>().IsVisible())
			{
				Close();
			}
			else
			{
				ChangeState<LoginScreen>();
			}
			return;
		}
		// Read into a local first so that both flags are consumed each frame; placed second in the
		// condition, it would be skipped whenever the list flag was set.
		bool profile = chatManager.ConsumeProfileUpdated();
		if (chatManager.ConsumeListChanged() || profile)
		{
			Refresh();
		}
		string field = FieldName();
		ButtonSearchField.SetText(field ?? string.Empty);
		// With no group names there is no field to search by, so search stays disabled.
		ButtonSearch.SetEnabled(field != null);
	}

	public Settings GetSettings()
	{
		return settings;
	}

	/// <summary>Shows search results.</summary>
	public void ShowSearchResults(List<Contact> results)
	{
		searchResults = results;
		Refresh();
	}

	private bool Authenticated()
	{
		return connection.IsConnected() && chatManager.HasNickname() && chatManager.Authentication == ChatManager.AuthStatus.AUTH_SUCCESS && chatManager.GetSelf() != null;
	}

	private string FieldName()
	{
		List<string> names = chatManager.GetGroupNames();
		// The index wraps around. With three names and searchField at 4, the field is names[1].
		return names == null || names.Count == 0 ? null : names[searchField % names.Count];
	}

	private void Toggle()
	{
		RosterOpen = !RosterOpen;
		Place();
	}

	/// <summary>Open: the whole panel shows at the right edge; closed: only the toggle.</summary>
	private void Place()
	{
		CanvasRoster.Visible = RosterOpen;
		// For example, a panel 250 wide in an 800-wide parent sits at 550 when open. When closed,
		// a toggle 40 wide puts it at 760, leaving only the toggle on screen.
		Canvas.SetX(FindControl().GetRect().width - (RosterOpen ? Canvas.GetRect().width : ButtonToggle.GetRect().width));
	}

	private void Refresh()
	{
		foreach (Control row in rows)
		{
			row.RemoveFromParent();
		}
		rows.Clear();
		Contact self = chatManager.GetSelf();
		if (self != null)
		{
			ImageOwn.SetTexture(self.Avatar.Picture);
			LabelOwn.SetText(self.DisplayName);
			ButtonPresence.SetText(Localizer.Get("GA." + self.Presence));
		}
		List<Contact> friends = chatManager.Friends;
		// At most eight friend rows and four result rows are drawn; the rest of each list is not
		// shown.
		for (int i = 0; i < friends.Count && i < 8; i++)
		{
			Control row = Row(CanvasContact, i);
			Contact contact = friends[i];
			// A local per row, so each click handler below acts on its own contact.
			string name = contact.Username;
			bool requesting = contact.Subscription == ChatManager.SubscriptionStatus.IS_REQUESTING_FRIENDSHIP;
			row.GetControlById<Image>("ImageAvatar").SetTexture(contact.Avatar.Picture);
			Button chat = row.GetControlById<Button>("ButtonName");
			// The " *" marks contacts whose IsHidden is set. ChatPanel clears that flag when it
			// shows the conversation as read.
			chat.SetText(contact.DisplayName + (contact.IsHidden ? " *" : string.Empty));
			chat.SetEnabled(contact.Subscription == ChatManager.SubscriptionStatus.IS_FRIEND);
			chat.OnClick = b => GetState<ChatPanel>().OpenConversation(name);
			row.GetControlById<Label>("LabelStatus").SetText(contact.Group ?? Localizer.Get("GA." + contact.Presence));
			Button approve = row.GetControlById<Button>("ButtonApprove");
			// Incoming requests get approve and decline in place of remove.
			approve.Visible = requesting;
			approve.OnClick = b => chatManager.RequestRegistration(name);
			Button decline = row.GetControlById<Button>("ButtonDecline");
			decline.Visible = requesting;
			decline.OnClick = b => chatManager.RequestAvatar(name);
			Button remove = row.GetControlById<Button>("ButtonRemove");
			remove.Visible = !requesting;
			// For a friendship this user requested, remove sends a different request than for an
			// existing friend.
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
			row.GetControlById<Label>("LabelResult").SetText(contact.DisplayName + " (" + name + ")");
			Button add = row.GetControlById<Button>("ButtonAdd");
			// Add is offered only when no friendship exists or one has ended.
			add.Visible = contact.Subscription == ChatManager.SubscriptionStatus.NO_FRIEND || contact.Subscription == ChatManager.SubscriptionStatus.FRIENDSHIP_REMOVED || contact.Subscription == ChatManager.SubscriptionStatus.FRIENDSHIP_DECLINED;
			add.OnClick = b => chatManager.RequestLogin(name);
		}
		FindControl().PerformLayout();
	}

	/// <summary>A copy of the template row, placed index rows below it.</summary>
	private Control Row(Control template, int index)
	{
		Control row = template.Clone(true);
		row.Visible = true;
		// Bottom edge measured from the parent's top. With a template yMax of 120, a parent at y
		// 20 and a row height of 30, row 2 ends at 160.
		row.SetBottom(template.GetDesignRect().yMax - template.GetParent().GetDesignRect().y + index * template.GetDesignRect().height);
		template.GetParent().AddChild(row);
		rows.Add(row);
		return row;
	}

	public class Settings
	{
		public bool ShowIngame;
	}
}
}
