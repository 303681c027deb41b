using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace c
{
/// <summary>
/// Track selection page; the countdown hook runs every frame.
/// </summary>
public class MainMenuState : State
{
	public override void OnEnable2()
	{
		base.OnEnable2();
		ApplyLayout(GuiReader.Read("StateMenuTrackSelection"));
	}

	public override void Update()
	{
		base.Update();
		UpdateCountdown();
	}

	public virtual void UpdateCountdown()
	{
	}
}

/// <summary>
/// A page with a Next button (disabled at first) that goes on to the track selection.
/// </summary>
public class SimpleMenuState : State
{
	public Button ButtonNext;

	public override void OnEnable2()
	{
		base.OnEnable2();
		ApplyLayout(GuiReader.Read("StateGameMenuAccept"));
		ButtonNext.SetEnabled(false);
		ButtonNext.OnClick = b => ChangeState<MainMenuState>();
	}
}

/// <summary>
/// Ranking page; it lets the subclass fill the command dialog it runs on opening, then lists
/// ModeMenu.CompetitionRanks, one copy of the CanvasRank row per competition.
/// </summary>
public class RankingMenuState : State
{
	public Canvas CanvasRank;

	public override void OnEnable2()
	{
		base.OnEnable2();
		ApplyLayout(GuiReader.Read("StateGameMenuRanking"));
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		C.CommandDialog dialog = GetState<C.CommandDialog>();
		PrepareRankingDialog(dialog);
		if (dialog.Pending)
		{
			AddChild(dialog);
		}
		else
		{
			ShowRanks();
		}
	}

	public override void OnChildClosed(ControlNode child)
	{
		base.OnChildClosed(child);
		ShowRanks();
	}

	protected virtual void PrepareRankingDialog(C.CommandDialog aDialog)
	{
	}

	/// <summary>Track name (from the stored calendar), qualified or not, points and rank as the track selection shows them.</summary>
	private void ShowRanks()
	{
		Dictionary<int, CompetitionRank> ranks = GetState<ModeMenu>().CompetitionRanks;
		if (ranks == null)
		{
			return;
		}
		XmlTrackActivatorEntry[] tracks = GetState<UserConfigState>().GetConfig().TrackActivation.GetDecoded().Tracks;
		float? y = CanvasRank.GetBottom();
		foreach (KeyValuePair<int, CompetitionRank> rank in ranks)
		{
			XmlTrackActivatorEntry track = Array.Find(tracks, t => t.Id == rank.Key);
			Control row = CanvasRank.Clone(true);
			row.Visible = true;
			row.SetBottom(y);
			y += CanvasRank.GetHeight();
			row.GetControlById<Label>("LabelTrack").SetText(track == null ? string.Empty : global::B.Localizer.Get(GetState<C.AccountState>().GetTrackName(track.TrackId)));
			row.GetControlById<Label>("LabelQualified").SetText(global::B.Localizer.Get("StateMenuTrackSelection.TextTournamentInfo." + (rank.Value.kE ? "Qualified" : "NotQualified")));
			row.GetControlById<Label>("LabelTimeValue").SetText(rank.Value.kf > 0 && rank.Value.kF > 0 ? global::B.Localizer.Get("StateMenuTrackSelection.LabelTimeValue").Replace("[points]", string.Format("{0:0.00}", rank.Value.kf / 1000f)).Replace("[rank]", rank.Value.kF.ToString()) : "--");
			CanvasRank.GetParent().AddChild(row);
		}
		CanvasRank.GetParent().RefreshLayout();
	}
}

public class PagedMenuState : State
{
	public override void OnEnable2()
	{
		base.OnEnable2();
		ApplyLayout(GuiReader.Read("StateGameMenuHelp"));
	}
}

/// <summary>
/// Customize page: UpdatePanel runs every frame; leaving goes through RunAfterAppearanceSave.
/// </summary>
public class CustomizeMenuState : State
{
	public override void OnEnable2()
	{
		base.OnEnable2();
		ApplyLayout(GuiReader.Read("StateGameMenuCustomize"));
	}

	public override void Update()
	{
		base.Update();
		UpdatePanel();
	}

	public virtual void UpdatePanel()
	{
	}

	protected virtual void RunAfterAppearanceSave(Action aOnComplete)
	{
		aOnComplete();
	}

	internal void Continue(Action next)
	{
		RunAfterAppearanceSave(next);
	}
}

/// <summary>
/// Options page; the user config is saved when it closes.
/// </summary>
public class OptionsBaseState : State
{
	public override void OnEnable2()
	{
		base.OnEnable2();
		ApplyLayout(GuiReader.Read("StateGameMenuOptions"));
	}

	public override void OnDisable2()
	{
		GetState<UserConfigState>().Save();
		base.OnDisable2();
	}
}

/// <summary>
/// Login screen: login or registration by nickname and password; the subclass handles the
/// command dialog's result.
/// </summary>
public class ProfileState : State
{
	public Button ButtonLogin;

	public Button ButtonRegister;

	public Button ButtonBack;

	public TextInput TextInputNickname;

	public TextInput TextInputPassword;

	public override void OnEnable2()
	{
		base.OnEnable2();
		IsModal = true;
		ApplyLayout(GuiReader.Read("StateGameMenuLogin"));
		ButtonBack.OnClick = b => Close();
		ButtonLogin.OnClick = b => Send(false);
		ButtonRegister.OnClick = b => Send(true);
	}

	private void Send(bool register)
	{
		string nickname = TextInputNickname.GetText();
		if (string.IsNullOrEmpty(nickname))
		{
			return;
		}
		string hash = global::B.DebugLog.HashPassword(TextInputPassword.GetText());
		C.CommandDialog dialog = GetState<C.CommandDialog>();
		if (register)
		{
			C.ScoreSubmission request = new C.ScoreSubmission();
			request.kz = nickname;
			request.kV = hash;
			request.ku = GetState<C.AccountState>().Edition.Id;
			request.ky = GetState<UserConfigState>().GetConfig().Language;
			request.kw = global::B.DeviceInfo.GetDescription();
			request.kx = global::B.DebugLog.GetDeviceId();
			dialog.AddCommand(request);
		}
		dialog.AddLogin(nickname, hash);
		AddChild(dialog);
	}
}
}
