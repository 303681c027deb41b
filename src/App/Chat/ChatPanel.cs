namespace App.Chat
{
// Conversation screen of the chat overlay.
public class ChatPanel : State
{
}

// Chat settings screen; ModeGa only reads its layout root.
public class SettingsPanel : State
{
}
}
