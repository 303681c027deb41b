/*
 * Runs stored jumps through a loop driven by Update. With no list held, it queues an
 * UncheckedGamesCommand on the CommandDialog; when the dialog closes, OnChildClosed keeps the
 * list, or stops on failure or an empty list. Each later pass hands the entry at CurrentIndex to
 * StartValidation, calls UpdateSimulation while Step is SIMULATING, and ValidateJump once it is
 * FINISHED. The base hooks are empty, and this class never sets Step past IDLE or raises
 * CurrentIndex, so a derived class must do both for the loop to move on.
 */
using System.Collections.Generic;
using B;
using C;
using c;
using Magic.Game.Common.User;

/// <summary>State of the validation of one stored jump.</summary>
public enum ValidationStep
{
	IDLE,
	SIMULATING,
	FINISHED
}

/// <summary>
/// Server-side validation mode: logs in (Nickname, Password), fetches stored jumps (UncheckedGamesCommand) of the configured
/// track from index NextIndex, re-simulates each (UpdateSimulation) and reports the verdict (CheckedGameCommand).
/// </summary>
public class ValidationModeState : State
{
	public string Nickname;
	public string Password;
	public string TrackName;
	public int TournamentId = -1;
	public Weather Weather;
	public bool ShowJumper = true;
	public bool DryRun;
	public int NextIndex;
	public UncheckedGamesCommand UncheckedGames;
	public int CurrentIndex;
	public ValidationStep Step;
	private int trackId;
	private bool running;

	public int GetTrackId()
	{
		return trackId;
	}

	public virtual void ValidateJump()
	{
	}

	public virtual void SetupJumper()
	{
	}

	public virtual void StartValidation(UncheckedGamesCommand.UncheckedGame storedJump)
	{
	}

	public virtual void SetRaceScore(int score)
	{
	}

	public virtual void UpdateSimulation()
	{
	}

	protected virtual void OnLogin()
	{
	}

	public override void OnEnable2()
	{
		XmlUserConfig config = State.GetState<UserConfigState>().GetConfig();
		// An empty configured track name falls back to the edition's first track.
		TrackName = string.IsNullOrEmpty(config.TrackName) ? State.GetState<AccountState>().Edition.GetTracks()[0].Name : config.TrackName;
		Weather = (Weather)config.Weather;
		RaceType type = (RaceType)config.RaceType;
		// Example: RaceType TOURNAMENT or PRIVATETOURNAMENT keeps config.TournamentId; any other
		// type gives -1, which goes unchanged into UncheckedGamesCommand.
		TournamentId = type == RaceType.TOURNAMENT || type == RaceType.PRIVATETOURNAMENT ? config.TournamentId : -1;
		trackId = State.GetState<AccountState>().GetTrackIndex(TrackName);
		Step = ValidationStep.IDLE;
		UncheckedGames = null;
		CurrentIndex = 0;
		running = false;
		// The base runs after the fields are set, so anything it triggers sees the new track and a
		// cleared list.
		base.OnEnable2();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		// Set before OnLogin, so a login override already sees the loop as running.
		running = true;
		OnLogin();
	}

	public override void OnChildClosed(ControlNode child)
	{
		base.OnChildClosed(child);
		CommandDialog dialog = child as CommandDialog;
		if (dialog == null)
		{
			return;
		}
		UncheckedGamesCommand list = dialog.GetCommand<UncheckedGamesCommand>();
		// A failed request stops the loop for good; only a new OnEnable2 and OnLateEnable start it
		// again.
		if (dialog.HasFailed())
		{
			DebugLog.Log("validation stopped, server request failed");
			running = false;
		}
		else if (list != null)
		{
			UncheckedGames = list;
			CurrentIndex = 0;
			// An empty reply ends the run; a non-empty one restarts at entry 0.
			running = list.kN.Count > 0;
			if (!running)
			{
				DebugLog.Log("validation finished");
			}
		}
	}

	public override void Update()
	{
		base.Update();
		// Each step waits while a request dialog is open, so no new request is queued before the
		// last answer has arrived.
		if (!running || State.GetState<CommandDialog>().IsVisible())
		{
			return;
		}
		if (Step == ValidationStep.SIMULATING)
		{
			UpdateSimulation();
		}
		else if (Step == ValidationStep.FINISHED)
		{
			ValidateJump();
			if (DryRun)
			{
				// In a dry run the list is dropped, so the next IDLE pass fetches again from
				// NextIndex rather than going on to the next entry.
				UncheckedGames = null;
			}
			Step = ValidationStep.IDLE;
		}
		else if (UncheckedGames != null && CurrentIndex < UncheckedGames.kN.Count)
		{
			StartValidation(UncheckedGames.kN[CurrentIndex]);
		}
		else
		{
			UncheckedGames = null;
			// NextIndex is not changed here, so the fetch repeats the same start index unless a
			// hook moves it.
			State.GetState<CommandDialog>().AddCommand(new UncheckedGamesCommand(this, trackId, (int)Weather, TournamentId, NextIndex));
			AddChild<CommandDialog>();
		}
	}
}
