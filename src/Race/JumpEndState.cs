/*
 * After a jump, shows its result texts one at a time in a MessageDialog child and then picks the
 * next state. OnEnable2 builds the qualification and record texts from the reply fields and opens
 * the first message; each time the dialog closes, OnChildClosed opens the next. Update does
 * nothing while a message shows, so the state change waits until ShowRaceJumpResult returns false.
 * OnDisable2 clears the reply fields and texts for the next jump.
 */
using System.Collections.Generic;
using B;
using C;
using Magic.Game.Common.User;
using Race.Base;
using SkiJumping;

/// <summary>
/// After a jump: shows the queued result messages one by one in the message dialog, then goes on
/// to the next tournament jump (or replayed jump), else to the race result.
/// </summary>
public class JumpEndState : State
{
	public string ResultMessage = string.Empty;
	public List<string> QualificationMessages = new List<string>();
	public string BestTimeMessage = string.Empty;
	public List<int> RecordKinds = new List<int>();
	public List<C.Ranking.FriendEntry> Rankings;
	public int Rank;
	public int TotalCredit;
	public int Points;
	public int Bonus;
	public List<int> Record;
	public bool Qualified;
	private bool showing;

	public override void OnEnable2()
	{
		base.OnEnable2();
		// A null Record becomes an empty list so the Count check below works; a non-null Record is
		// the same list object, not a copy.
		RecordKinds = Record ?? new List<int>();
		if (Qualified)
		{
			QualificationMessages.Add(Localizer.Get("StateGameRaceJumpResult.Qualified"));
		}
		if (RecordKinds.Count > 0)
		{
			// Example: Rank 3 and Points 120 turn "[rank]" into "3" and "[points]" into "120" in
			// the localized text.
			BestTimeMessage = Localizer.Get("StateGameRaceJumpResult.NewRecord").Replace("[rank]", Rank.ToString()).Replace("[points]", Points.ToString());
		}
		// False when nothing is queued, so the next Update leaves this state at once.
		showing = ShowRaceJumpResult();
	}

	public override void OnDisable2()
	{
		// RecordKinds is not cleared here; OnEnable2 reassigns it from Record on the next entry.
		Rank = TotalCredit = Points = Bonus = 0;
		Record = null;
		Qualified = false;
		Rankings = null;
		ResultMessage = BestTimeMessage = string.Empty;
		QualificationMessages.Clear();
		base.OnDisable2();
	}

	public override void OnChildClosed(ControlNode child)
	{
		base.OnChildClosed(child);
		// Only a closed MessageDialog advances the queue; other children leave showing as it was.
		if (child is MessageDialog)
		{
			showing = ShowRaceJumpResult();
		}
	}

	public override void Update()
	{
		base.Update();
		if (showing)
		{
			return;
		}
		JumpRaceState race = State.GetState<JumpRaceState>();
		SkiJumperController jumper = race.GetActiveJumper();
		JumpResult round = jumper.GetCurrentRound();
		// Tournament replay with stored jumps left, e.g. JumpCount 2 of 4 stored:
		// KeepReplayPosition is set before the change so playback goes on from there.
		if (race.GetRaceType() == RaceType.TOURNAMENT && jumper.IsReplayMode() && round.JumpCount < round.Jumps.Count)
		{
			State.GetState<ReplayPlaybackState>().KeepReplayPosition = true;
			ChangeState<ReplayPlaybackState>();
		}
		else if (race.GetRaceType() == RaceType.TOURNAMENT && !jumper.IsReplayMode() && round.JumpCount < 4)
		{
			State.GetState<RaceStartMenuState>().IsRetry = true;
			ChangeState<RaceStartMenuState>();
		}
		else
		{
			ChangeState<RaceResultState>();
		}
	}

	/// <summary>Opens the next message; false when nothing is left. The base shows ResultMessage.</summary>
	protected virtual bool ShowRaceJumpResult()
	{
		if (string.IsNullOrEmpty(ResultMessage))
		{
			return false;
		}
		ShowMessage(ResultMessage);
		// Cleared so the next call returns false and Update can move on.
		ResultMessage = string.Empty;
		return true;
	}

	public void ShowMessage(string text)
	{
		AddChild<MessageDialog>();
		// The dialog text is set through the shared MessageDialog state that AddChild just opened.
		State.GetState<MessageDialog>().Text.SetText(text);
	}
}
