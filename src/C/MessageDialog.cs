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
		GS = true;
		a(Magic.Gui.Unity.Reader.GuiReader.A("StateMessageDialog"));
		ButtonOk.OnClick = b => J();
	}
}
}
