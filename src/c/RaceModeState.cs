using System.Collections.Generic;
using Magic.Game.Common.User;

namespace c
{
/// <summary>
/// The race mode: race type, track, weather, tournament and credit of the current race, the pause
/// flag, and the hooks JumpRaceState fills (world callbacks, cameras, jumper, per-frame update).
/// </summary>
public class RaceModeState : State
{
	public int TrackId;
	private RaceType raceType;
	private string track;
	private Weather weather;
	private int tournament = -1;
	private int credit;
	private bool paused;
	private bool replaying;
	private readonly Dictionary<string, InitWorldCallback> worldCallbacks = new Dictionary<string, InitWorldCallback>();

	public RaceType GetRaceType()
	{
		return raceType;
	}

	public void SetRaceType(RaceType type)
	{
		raceType = type;
	}

	public string GetTrackName()
	{
		return track;
	}

	public void SetTrackName(string name)
	{
		track = name;
	}

	public Weather GetWeather()
	{
		return weather;
	}

	public void SetWeather(Weather w)
	{
		weather = w;
	}

	public int GetTournamentId()
	{
		return tournament;
	}

	public void SetTournamentId(int id)
	{
		tournament = id;
	}

	public static JumpRoundBase.DataType GetDataType(RaceType type)
	{
		return type == RaceType.TRAINING ? JumpRoundBase.DataType.TRAINING : type == RaceType.QUALIFYING ? JumpRoundBase.DataType.QUALIFYING : JumpRoundBase.DataType.TOURNAMENT;
	}

	public int GetCredit()
	{
		return credit;
	}

	public void SetCredit(int value)
	{
		credit = value;
	}

	// The credit factor is not used.
	public void SetCreditFactor(float factor)
	{
	}

	public void RegisterWorldCallback(string name, InitWorldCallback callback)
	{
		worldCallbacks[name] = callback;
	}

	/// <summary>Game paused.</summary>
	public bool IsGamePaused()
	{
		return paused;
	}

	public void SetGamePaused(bool value)
	{
		paused = value;
	}

	public bool IsReplaying()
	{
		return replaying;
	}

	/// <summary>Offline: no login, so no server races.</summary>
	public bool IsOffline()
	{
		return State.GetState<C.ProfileState>().GetProfile().IsDefaultProfile;
	}

	protected void SetReplaying(bool replay)
	{
		replaying = replay;
	}

	public virtual void PrepareJumper(bool replay)
	{
		SetReplaying(replay);
	}

	public virtual void InitSession()
	{
	}

	public virtual void ApplyCredit(int value, float factor)
	{
		credit = value;
	}

	public virtual void UpdateJumpers()
	{
	}

	protected virtual void SetupCameras()
	{
	}

	protected virtual void OnStateEntered(string id)
	{
	}

	public override void OnEnable2()
	{
		paused = false;
		base.OnEnable2();
	}

	/// <summary>Runs once the race scenes have loaded: world callbacks, scene roots, cameras.</summary>
	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		foreach (InitWorldCallback callback in new List<InitWorldCallback>(worldCallbacks.Values))
		{
			callback();
		}
		OnStateEntered(GetTrackName());
		SetupCameras();
	}

	public override void OnDisable2()
	{
		worldCallbacks.Clear();
		paused = false;
		base.OnDisable2();
	}

	public override void Update()
	{
		base.Update();
		UpdateJumpers();
	}
}
}
