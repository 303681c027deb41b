using System;
using System.Text;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Chat
{
/// <summary>
/// Conversation with the friend chosen in the roster: the last messages with their times, and an input
/// (at most Contact.MaxTextLength characters) that sends to that friend. Shown only while the chat is
/// authenticated and the friend is in the roster.
/// </summary>
public class ChatPanel : State
{
	public Canvas CanvasChat;

	public Label LabelName;

	public Text TextMessages;

	public TextInput TextInput;

	public Button ButtonSend;

	public Button ButtonClose;

	private const int VisibleMessages = 12;

	private string username;

	private ChatManager chatManager;

	public override void OnEnable2()
	{
		base.OnEnable2();
		chatManager = GetState<ChatManager>();
		username = null;
		ApplyLayout(GuiReader.Read("StateGaChat"));
		ButtonSend.OnClick = b => Send();
		ButtonClose.OnClick = b => username = null;
	}

	/// <summary>Opens the conversation with a friend; its messages count as read.</summary>
	public void OpenConversation(string name)
	{
		username = name;
		Show(true);
	}

	public override void Update()
	{
		base.Update();
		Contact contact = Current();
		CanvasChat.Visible = contact != null && GetState<ContactsPanel>().IsVisible();
		if (contact == null)
		{
			return;
		}
		string text = TextInput.GetText() ?? string.Empty;
		if (text.Length > Contact.MaxTextLength)
		{
			TextInput.SetText(text.Substring(0, Contact.MaxTextLength));
		}
		ButtonSend.SetEnabled(text.Length > 0);
		Show(chatManager.ConsumeMessagesChanged());
	}

	private Contact Current()
	{
		return username == null || chatManager.GetSelf() == null ? null : chatManager.Friends.Find(f => f.Username == username);
	}

	private void Show(bool read)
	{
		Contact contact = Current();
		if (contact == null)
		{
			return;
		}
		if (read && contact.IsHidden)
		{
			contact.IsHidden = false;
		}
		LabelName.SetText(contact.DisplayName);
		StringBuilder lines = new StringBuilder();
		for (int i = Math.Max(0, contact.Tags.Count - VisibleMessages); i < contact.Tags.Count; i++)
		{
			Contact.ContactTag tag = contact.Tags[i];
			lines.Append(tag.Category + " " + (tag.IsImportant ? contact.DisplayName : chatManager.GetSelf().DisplayName) + ": " + tag.Text + "\n");
		}
		TextMessages.SetText(lines.ToString());
	}

	private void Send()
	{
		Contact contact = Current();
		string text = TextInput.GetText();
		if (contact == null || string.IsNullOrEmpty(text))
		{
			return;
		}
		chatManager.RequestAddFriend(contact.Username, text);
		contact.Tags.Add(new Contact.ContactTag { Text = text, Category = DateTime.Now.ToString("HH:mm") });
		TextInput.SetText(string.Empty);
		Show(false);
	}
}

/// <summary>
/// Chat settings, opened from the roster: whether the contacts show in game (read by Game.OnGameShown).
/// The layout is read once so the toggle keeps its state between openings.
/// </summary>
public class SettingsPanel : State
{
	public RadioButton RadioButtonShowIngame;

	public Button ButtonClose;

	public override void OnEnable2()
	{
		base.OnEnable2();
		if (FindControl() == null)
		{
			ApplyLayout(GuiReader.Read("StateGaSettings"));
			RadioButtonShowIngame.OnChanged = r => GetState<ContactsPanel>().GetSettings().ShowIngame = r.IsChecked();
			ButtonClose.OnClick = b => Close();
		}
	}
}
}
