/*
 * Shows a modal yes/no layout. Each button stores the choice and then closes, so IsAccepted is
 * read after the dialog closes.
 */
using Magic.Gui.Unity.Controls;

namespace C
{
/// <summary>
/// Modal yes/no question; IsAccepted() tells whether it was accepted.
/// </summary>
public class ConfirmDialogNode : State
{
	public Text Text;

	public Button ButtonYes;

	public Button ButtonNo;

	private bool accepted;

	public bool IsAccepted()
	{
		return accepted;
	}

	public override void OnEnable2()
	{
		base.OnEnable2();
		IsModal = true;
		// Reset on each open, so a close without either button reads as declined.
		accepted = false;
		ApplyLayout(Magic.Gui.Unity.Reader.GuiReader.Read("StateConfirmDialog"));
		ButtonYes.OnClick = b => Close(true);
		ButtonNo.OnClick = b => Close(false);
	}

	private void Close(bool accept)
	{
		accepted = accept;
		Close();
	}
}
}
