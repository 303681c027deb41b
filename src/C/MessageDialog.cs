using Magic.Gui.Unity.Controls;

namespace C
{
/// <summary>
/// Modal message with an OK button that closes it.
/// </summary>
public class MessageDialog : State
{
	public Text Text;

	public Button ButtonOk;

	public override void OnEnable2()
	{
		base.OnEnable2();
		IsModal = true;
		ApplyLayout(Magic.Gui.Unity.Reader.GuiReader.Read("StateMessageDialog"));
		ButtonOk.OnClick = b => Close();
	}
}
}
