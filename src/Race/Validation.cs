using System.Collections.Generic;
using B;
using C;
using c;
using Magic.Game.Common.User;

/// <summary>State of the validation of one stored jump.</summary>
public enum cq
{
	mB,
	mb,
	mC
}

/// <summary>
/// Server-side validation mode: logs in (Mt, MT), fetches stored jumps (CP) of the configured
/// track from index MY, re-simulates each (UpdateSimulation) and reports the verdict (Cs).
/// </summary>
public class cQ : State
{
	public string Mt;
	public string MT;
	public string Mu;
	public int MU = -1;
	public Weather MV;
	public bool Mv = true;
	public bool MW;
	public int MY;
	public CP MX;
	public int Mw;
	public cq MZ;
	private int trackId;
	private bool running;

	public int e()
	{
		return trackId;
	}

	public virtual void ValidateJump()
	{
	}

	public virtual void SetupJumper()
	{
	}

	public virtual void StartValidation(CP.Cp storedJump)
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
		XmlUserConfig config = State.GetState<UserConfigState>().B();
		Mu = string.IsNullOrEmpty(config.TrackName) ? State.GetState<AccountState>().Kf.GetTracks()[0].Name : config.TrackName;
		MV = (Weather)config.Weather;
		RaceType type = (RaceType)config.RaceType;
		MU = type == RaceType.TOURNAMENT || type == RaceType.PRIVATETOURNAMENT ? config.TournamentId : -1;
		trackId = State.GetState<AccountState>().B(Mu);
		MZ = cq.mB;
		MX = null;
		Mw = 0;
		running = false;
		base.OnEnable2();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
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
		CP list = dialog.GetCommand<CP>();
		if (dialog.e())
		{
			DebugLog.a("validation stopped, server request failed");
			running = false;
		}
		else if (list != null)
		{
			MX = list;
			Mw = 0;
			running = list.kN.Count > 0;
			if (!running)
			{
				DebugLog.a("validation finished");
			}
		}
	}

	public override void Update()
	{
		base.Update();
		if (!running || State.GetState<CommandDialog>().h())
		{
			return;
		}
		if (MZ == cq.mb)
		{
			UpdateSimulation();
		}
		else if (MZ == cq.mC)
		{
			ValidateJump();
			if (MW)
			{
				MX = null;
			}
			MZ = cq.mB;
		}
		else if (MX != null && Mw < MX.kN.Count)
		{
			StartValidation(MX.kN[Mw]);
		}
		else
		{
			MX = null;
			State.GetState<CommandDialog>().A(new CP(this, trackId, (int)MV, MU, MY));
			AddChild<CommandDialog>();
		}
	}
}
