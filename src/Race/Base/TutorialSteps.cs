using B;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using SkiJumping;
using UnityEngine;
using c;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using SkiJumperState = SkiJumping.SkiJumperController.SkiJumperState;

namespace Race.Base
{
/// <summary>First step, opened on the start menu: turns tutorial mode on and starts the jump.</summary>
public class TutorialStartState : TutorialStepState
{
	private bool started;

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		started = false;
		RaceSession.ConfigureMode(true);
		UserConfigState configs = State.GetState<UserConfigState>();
		((XmlGameUserConfig)configs.GetConfig()).FirstTimePlaying = false;
		configs.Save();
		StepCompleted = true;
	}

	public override void Update()
	{
		base.Update();
		if (!started)
		{
			started = true;
			State.GetState<RaceStartMenuState>().ChangeState<SkiJumpScreen>();
			State.GetState<SkiJumpScreen>().AddChild<TutorialWindState>();
		}
	}
}

/// <summary>A step of the jump: shows its hint (pausing until a click or 5 s), then watches the jumper.</summary>
public abstract class TutorialHintState : TutorialStepState
{
	public Button ButtonCancel;
	public Button ButtonRestart;
	public Canvas Canvas;
	public Canvas CanvasFlying;
	public Canvas CanvasJumping;
	public Canvas CanvasLanding;
	public Canvas CanvasWind;
	public Image ImageFlyBack;
	public Image ImageFlyMarker;

	protected abstract Canvas Hint();

	protected abstract void Watch(SkiJumperState state);

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		ApplyLayout(GuiReader.Read("StateGameRaceTutorial"));
		CanvasWind.Visible = CanvasJumping.Visible = CanvasFlying.Visible = CanvasLanding.Visible = false;
		ImageFlyBack.Visible = ImageFlyMarker.Visible = ButtonRestart.Visible = false;
		Hint().Visible = Canvas.Visible = true;
		ButtonRestart.OnClick = delegate(Button b) { RetryTutorial(); };
		ButtonCancel.OnClick = delegate(Button b) { ExitTutorial(); };
		RaceSession.SetGamePaused(true);
	}

	public override void Update()
	{
		base.Update();
		if (Canvas.Visible)
		{
			if ((RaceSession.IsGamePaused() && Input.GetMouseButtonUp(0)) || DebugLog.GetTime() - StartTime > TimeoutSeconds)
			{
				Canvas.Visible = false;
				RaceSession.SetGamePaused(false);
			}
		}
		else if (FlightData != null)
		{
			Watch(FlightData.CurrentState);
		}
	}

	protected JumpData Jump()
	{
		return ((SkiJumperController)FlightData).GetCurrentJump();
	}
}

/// <summary>Passed when the run starts in calm wind (the game zeroes wind under 15).</summary>
public class TutorialWindState : TutorialHintState
{
	protected override Canvas Hint()
	{
		return CanvasWind;
	}

	protected override void Watch(SkiJumperState state)
	{
		if (state > SkiJumperState.WIND)
		{
			StepCompleted = Jump().WindForce == 0;
			ChangeState<TutorialJumpingState>();
		}
	}
}

/// <summary>Passed when the take-off force is within half of perfect; ends once the flight has a height above the snow.</summary>
public class TutorialJumpingState : TutorialHintState
{
	protected override Canvas Hint()
	{
		return CanvasJumping;
	}

	protected override void Watch(SkiJumperState state)
	{
		if (state > SkiJumperState.FLYING || state == SkiJumperState.FLYING && FlightData.GetJumpLanded() > 0f)
		{
			StepCompleted = System.Math.Abs(Jump().JumpForce) < 50;
			ChangeState<TutorialFlyingState>();
		}
	}
}

/// <summary>Passed when the jumper lands without a crash.</summary>
public class TutorialLandingState : TutorialHintState
{
	protected override Canvas Hint()
	{
		return CanvasLanding;
	}

	protected override void Watch(SkiJumperState state)
	{
		if (state >= SkiJumperState.LANDING_DONE)
		{
			StepCompleted = !FlightData.AssistedJump;
			ChangeState<TutorialEndState>();
		}
	}
}
}
