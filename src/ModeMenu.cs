using System.Collections.Generic;
using Magic.Gui.Unity.Controls;

/// <summary>
/// The menu mode: a menu bar over one page (customize first); EnterRaceMode() changes to the race mode.
/// </summary>
public class ModeMenu : State
{
	public Button ButtonCustomize;

	public Button ButtonPlay;

	public Button ButtonRanks;

	public Button ButtonOptions;

	public Button ButtonHelp;

	public Dictionary<int, CompetitionRank> CompetitionRanks;

	public override void OnEnable2()
	{
		base.OnEnable2();
		// Opened again after a race: the next page that needs the ranks fetches the current ones.
		CompetitionRanks = null;
		ApplyLayout(Magic.Gui.Unity.Reader.GuiReader.Read("ModeMenu"));
		ButtonCustomize.OnClick = b => Show<c.CustomizeMenuState>();
		ButtonPlay.OnClick = b => Show<c.SimpleMenuState>();
		ButtonRanks.OnClick = b => Show<c.RankingMenuState>();
		ButtonOptions.OnClick = b => Show<c.OptionsBaseState>();
		ButtonHelp.OnClick = b => Show<c.PagedMenuState>();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		ApplyScene("Menu");
		AddChild<c.CustomizeMenuState>();
	}

	protected virtual void ApplyScene(string aId)
	{
	}

	public void EnterRaceMode()
	{
		ChangeState<c.RaceModeState>();
	}

	private void Show<T>() where T : State
	{
		State page = Children.Count > 0 ? Children[0] as State : null;
		c.CustomizeMenuState customize = page as c.CustomizeMenuState;
		if (customize != null)
		{
			customize.Continue(() => Open<T>(page));
		}
		else
		{
			Open<T>(page);
		}
	}

	private void Open<T>(State page) where T : State
	{
		if (page == null)
		{
			AddChild<T>();
		}
		else if (!(page is T))
		{
			page.ChangeState<T>();
		}
	}
}
