/*
 * Simulates one jump as a fixed-step state machine: UpdatePhysics moves the jumper from SITTING
 * through STARTING and RUNNING along the ramp spline, then JUMPING (takeoff), FLYING (point-mass
 * flight), and finally LANDING onto the snow spline or CRASH with the rigidbodies released, ending
 * in FINISH/DONE. Each step copies the previous target pose into PositionFrom/RotationFrom before
 * writing a new PositionTo/RotationTo. Reset has to run before a jump: it clears per-jump fields,
 * reseeds the wind noise and samples the start pose. Flight uses drag and lift polynomials that
 * depend on the flight angle, plus seeded Perlin noise for wind wobble. Takeoff and landing
 * results are written into the current jump record.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using b;

namespace SkiJumping
{
	public class SkiJumpPhysics : SkiJumperController {	
	/// <summary>
	/// Optional reference flight angles, one entry per ten flight steps. When the list is
	/// non-empty, FLYING compares CurrentAngle against a linear interpolation of these entries;
	/// otherwise it uses a fixed formula.
	/// </summary>
	public List<float> ReferenceAngles		= new List<float>();
	/// <summary>
	/// Gets CurrentAngle every tenth flight step, the same spacing ReferenceAngles is read at, and
	/// is cleared on entering LANDING_DONE.
	/// </summary>
	protected List<float> AngleHistory	= new List<float>();
	
	protected float CurrentAngle			= 0f;
	/// <summary>
	/// Reset sets this to -1, meaning no crash yet; both CRASH timers require it to be &gt;= 0.
	/// </summary>
	protected float CrashTime			= 0;
	protected float LandingSpeed			= 0;
	protected float ReferenceSpeed			= 0;
	protected float FinishDelay			= 0;
	/// <summary>
	/// LandingSplineStart and LandingSplineEnd are snow-spline fractions set by GetJumpOffset at
	/// touchdown.
	/// </summary>
	protected float LandingSplineStart			= 0;
	protected float LandingSplineEnd			= 0;
	/// <summary>
	/// Frame index at takeoff; flight-step counts are measured from it, modulo and divided by 10.
	/// </summary>
	private     int flightStartFrame			= 0;
	protected float LandingStartSpeed			= 0;
	protected float LandingStart			= 0;
	protected float LandingSideOffset			= 0;
	protected float ElapsedTime			= 0;
	protected float LandingSpeedCurrent			= 0;
	protected float LandingProgress			= 0;
	
	protected SkiJumperState PreviousState;
	protected float Lean			= 0;
	protected PerlinNoise WindNoiseSampler				= null;
	/// <summary>
	/// Sample count and running sum of the absolute takeoff-time value per flight step;
	/// GetSpeedScale averages them.
	/// </summary>
	private		int	  rotationSampleCount		= 0;
	private		float accumulatedRotation		= 0;
	
	protected float Phi			= 0;
	protected float RampDistance			= 0;
	/// <summary>
	/// Used two ways: in STARTING it is a countdown in seconds (the standup clip length), and from
	/// RUNNING on it is the normalized position along the ramp spline.
	/// </summary>
	protected float RampFraction			= 0;
	protected float RampVelocity			= 0;
	protected float LateralVelocity			= 0;
	protected Vector3 Position		= Vector3.zero;
	protected float TargetAngle			= 0;
	
	protected float Lift			= 0;
	protected float WindDrift			= 0;
	
	/// <summary>
	/// Multipliers on noise-driven wind drift and angle wobble; both stay 1 unless the constructor
	/// selects the mobile values.
	/// </summary>
	protected float WindModifierHorizontal			= 1;
	protected float WindModifierVertical			= 1;
	
	protected float SplinePosition			= 0;
	protected float SplineHeight			= 0;
	protected float SideOffset			= 0;
	private     float takeoffOffset		= 0;
	
	private     float heightAboveSnow		= 0;
	private     float takeoffSpeed		= 0;
		

	/// <summary>
	/// Returns takeoffOffset: the negated ramp Z at takeoff, -1 for an edge takeoff with no press
	/// blend, and 0 before takeoff.
	/// </summary>
	public float GetCurrentJump()
	{
		return this.takeoffOffset;
	}
	
	private void SetTakeoffOffset(float value)
	{
		this.takeoffOffset = value;
	}
	
	/// <summary>
	/// Returns height above snow, which UpdatePhysics zeroes at the start of every step and only
	/// FLYING sets.
	/// </summary>
	public float GetJumpLanded ()
	{
		return this.heightAboveSnow;
	}
	
	private void SetHeightAboveSnow(float value)
	{
		this.heightAboveSnow = value;
	}
	
	/// <summary>
	/// Returns RampFraction as it stands in the current state.
	/// </summary>
	public float IsReplayMode()
	{
		return this.RampFraction;
	}
	
	/// <summary>
	/// Returns takeoffSpeed, which is the Lift value fixed at takeoff.
	/// </summary>
	public float GetTakeoffTime ()
	{
		return this.takeoffSpeed;
	}
	
	private void SetTakeoffSpeed(float value)
	{
		this.takeoffSpeed = value;
	}
	
	/// <summary>
	/// Average absolute takeoff-time value over flight steps; before the first flight step both
	/// operands are zero and the float division yields NaN.
	/// </summary>
	public override float GetSpeedScale()
	{
		return this.accumulatedRotation / rotationSampleCount;
	}
	
	// jumper
	public SkiJumpPhysics(XmlAppJumperConstants constants, GameObject skier, JumpResult round, bool flag) : base(constants, skier, round, flag)
	{
		// Mobile wind multipliers are used when the round's platform equals either of two ids or
		// the running platform reports MOBILE.
		bool useMobilePhysics = round.Platform == 11 || round.Platform == 8 || global::B.DebugLog.GetPlatform() == MagicPlatform.MOBILE;
		if (useMobilePhysics)
		{
			global::B.DebugLog.LogWarning(LogCat.PHYSICS, "Using mobile physics");
			this.WindModifierVertical = Constants.WindModifierVMobile;
			this.WindModifierHorizontal = Constants.WindModifierHMobile;
		}
	}
	
	// Overrides
	
	public override void BeginWind ()
	{
		base.BeginWind ();
		// Seeding with Credit plus JumpCount gives each jump of a round its own noise that can be
		// repeated.
		this.WindNoiseSampler = new PerlinNoise (this.GetCurrentRound().Credit + this.GetCurrentRound().JumpCount);
	}
	
	/// <summary>
	/// Restores every per-jump field; it must run before SITTING/STARTING so that RampFraction
	/// holds the standup countdown.
	/// </summary>
	protected override void Reset()
	{
		base.Reset();
		
		this.SplinePosition = 0;
		this.SplineHeight = 0;
		this.Lift = 1f;
		
		this.Phi = 0;
		this.Position = Vector3.zero;
		this.CurrentAngle = 0;
		this.TargetAngle = 0;
		this.Lean = 0;
		this.RampVelocity = 0;
		this.RampDistance = 0;
		this.RampFraction = 0.7916679f;  // Hardcoded fallback when no skier object is available to read the start animation length from
		// With a skier object, the countdown becomes the length of the "startStandup" clip, so
		// RUNNING begins when that animation ends.
		if (this.SkierObject)
			this.RampFraction = this.SkierObject.animation.GetClip("startStandup").length;

		this.LandingSpeedCurrent = 0;
		this.LandingProgress = 0;
		this.ElapsedTime = 0;
		this.LandingSpeed = 0;
		this.ReferenceSpeed = 0;
		this.FinishDelay = 0;
		
		this.CrashTime = -1;
		this.rotationSampleCount = 0;
		this.accumulatedRotation = 0;
		
		// Reseeds just as BeginWind does, so resetting the same jump replays identical wind noise.
		this.WindNoiseSampler = new PerlinNoise(this.GetCurrentRound().Credit + this.GetCurrentRound().JumpCount);
		this.ElapsedTime = 0;
		
		this.SetTakeoffOffset(0);
		this.SetTakeoffSpeed(0);
				
		if (this.SkierObject)
		{
			// Bodies are briefly made non-kinematic so their velocity and pose can be cleared,
			// then set kinematic again; collisions stay off until a crash enables them.
			foreach (Rigidbody body in this.SkierObject.GetComponentsInChildren(typeof(Rigidbody)))
			{
				body.detectCollisions	= false;
				body.isKinematic		= false;
				body.velocity			= Vector3.zero;
				body.angularVelocity	= Vector3.zero;
				body.position			= Vector3.zero;
				body.rotation			= Quaternion.identity;			
				body.isKinematic 		= true;
			}
		}
		
		if (this.SkierModel)
			this.SkierModel.SetActiveRecursively(true);
		// The start offset is turned into a fraction of the ramp length (e.g. 7.5 on a 150-unit
		// spline gives 0.05). From and To start equal so the first interpolation does not jump.
		this.RampSplineController.SplineInterp.Sample (Constants.RampsplineStartoffset / this.RampSplineController.SplineInterp.Length, out this.PositionFrom, out this.RotationFrom);
		this.PositionTo = this.PositionFrom;
		this.RotationTo = this.RotationFrom;
	}

	protected override void UpdatePhysics ()
	{
		base.UpdatePhysics ();
		bool jumpPressed = this.JumpHeld;

		// Last step's target becomes this step's origin so the pose can be interpolated between
		// the two.
		this.PositionFrom = this.PositionTo;
		this.RotationFrom	= this.RotationTo;
		
		this.SetHeightAboveSnow(0);
		
		switch (this.CurrentState)
		{
		// While seated, both splines are held at their start and the bodies stay kinematic.
		case SkiJumperState.SITTING:
			this.RampSplineController.Reset ();
			this.SnowSpline.Reset ();
			if (this.SkierObject)
			{
				foreach (Rigidbody body in this.SkierObject.GetComponentsInChildren(typeof( Rigidbody )))
				{
					body.isKinematic = true;
				}
			}
			break;
		case SkiJumperState.STARTING:
			// Counts the standup time down by the step delta; at zero, RUNNING starts from ramp
			// distance 0 and velocity 0.
			this.RampFraction -= this.GetPhysicStepDelta();
			if (this.RampFraction <= 0 )
			{
				this.RampSplineController.Reset ();
				this.RampDistance = 0;
				this.RampVelocity = 0;
				this.CurrentState= SkiJumperState.RUNNING;
			}
			break;
		case SkiJumperState.RUNNING:
			// Distance is advanced with the old velocity; the velocity then grows by a fixed
			// amount per step that is not scaled by the delta. At distance 0 the fraction equals
			// Reset's start fraction.
			this.RampDistance += this.GetPhysicStepDelta() * this.RampVelocity;
			this.RampVelocity += Constants.RampAcceleration;
			this.RampFraction = (this.RampDistance + Constants.RampsplineStartoffset) / this.RampSplineController.SplineInterp.Length;
			this.RampSplineController.SplineInterp.Sample (this.RampFraction, out this.PositionTo, out this.RotationTo);
			this.SplinePosition = this.PositionTo.Z;
			this.SplineHeight = this.PositionTo.Y;
	
			// A press counts only after the fraction passes RunningdistPressMinimum (0.65 by
			// default). Reaching the ramp end without a press enters JUMPING uncharged, and that
			// state takes off at once because the fraction is already >= 1.
			if (jumpPressed && this.RampFraction > Constants.RunningdistPressMinimum)
			{
				this.PowerCharging = true;
				this.CurrentState = SkiJumperState.JUMPING;
			}
			else if (this.RampFraction >= 1 )
			{
				this.CurrentState= SkiJumperState.JUMPING;
			}
			
			break;
		case SkiJumperState.JUMPING:
			this.RampDistance += this.GetPhysicStepDelta() * this.RampVelocity;
			this.RampVelocity += Constants.RampAcceleration;
			this.RampFraction = (this.RampDistance + Constants.RampsplineStartoffset) / this.RampSplineController.SplineInterp.Length;
			// The angles are pinned to the initial flight angle on every JUMPING step, so flight
			// starts from it.
			this.CurrentAngle = Constants.JumpInitialAngle;
			this.TargetAngle = Constants.JumpInitialAngle;
			this.RampSplineController.SplineInterp.Sample (this.RampFraction, out this.PositionTo, out this.RotationTo);
			this.SplinePosition = this.PositionTo.Z;
			this.SplineHeight = this.PositionTo.Y;
	
			// Takeoff happens on release after charging past RunningdistReleaseMinimum, or when
			// the ramp end is reached.
			if ((this.PowerCharging && !jumpPressed && this.RampFraction > Constants.RunningdistReleaseMinimum) || this.RampFraction >= 1 )
			{
				// Set relative KP
				this.PoseBlend = this.EaseOut(this.PoseBlend);
				
				// If user pressed jump too early release PoseBlend
				if(this.PowerCharging)
				{
					// Still holding at the ramp end cancels the charge: the blend becomes 0 and
					// JumpForce 100.
					if(jumpPressed)
					{
						this.PowerCharging = false;
						this.PoseBlend = 0f;
						base.GetCurrentJump().JumpForce = 100;
					}
				}
		
				// If forced jump is on then no pressure
				if (!this.PowerCharging && !jumpPressed)
				{
					// Covers a run that reached the end without any press.
					this.PowerCharging = false;
					this.PoseBlend = 0f;
					base.GetCurrentJump().JumpForce = 100;
				}
				
				// Cut above the edge when just fallback
				if (this.PowerCharging && !jumpPressed)
				{
					// With IgnoreEdgeDistance 2: Z -1.5 is treated as the edge (0), while Z -5
					// becomes -3.
					if(this.SplinePosition > -Constants.IgnoreEdgeDistance)
					{
						this.SplinePosition = 0;						
					}
					else
					{
						this.SplinePosition += Constants.IgnoreEdgeDistance;
					}
				}

				// If drag & drop is on than use max kp
				if (this.WindEnabled)
				{
					this.PoseBlend = 1f;
					// With PoseBlend forced to 1, this gives JumpForce 0.
					base.GetCurrentJump().JumpForce = 100 - (int)global::b.MathHelper.Clamp (this.PoseBlend * 100, 0, 100);
				}
				
				// Landung jump
				this.SideOffset = 0;
				this.LateralVelocity = 0;
				this.Lean = 0;
				
				// On first jump
				float takeoffVelocity;
				takeoffVelocity = this.RampVelocity;																							// Xspeed

				// A locked camera removes wind entirely for this jump.
				if (this.CameraLocked)
				{
					base.GetCurrentJump().WindForce = 0;
					this.WindDrift = 0;
				}
				else
				{
					// The drift magnitude is raised to at least MinWinddrift and keeps its sign;
					// zero counts as positive. E.g. wind 10 × 0.00004 = 0.0004 becomes 0.001.
					this.WindDrift = base.GetCurrentJump().WindForce * Constants.WinddriftInitialModulate;
					if (this.WindDrift < Constants.MinWinddrift && this.WindDrift >=0)
						this.WindDrift = Constants.MinWinddrift;
							
					if (this.WindDrift > -Constants.MinWinddrift && this.WindDrift < 0)
						this.WindDrift = -Constants.MinWinddrift;
				}

				// Begin of jump
				float windFactor = 1-global::b.MathHelper.Abs(base.GetCurrentJump().WindForce)*0.01f* Constants.WindforceBeginnerInfluence;
				windFactor = this.EaseOut(windFactor);
				if (!this.BeginnerControls)
				{
					windFactor = 1-global::b.MathHelper.Abs(base.GetCurrentJump().WindForce)*0.01f* Constants.WindforceAdvancedInfluence;
				}

				// Influence of pressed key.
				float pressFactor = global::b.MathHelper.Abs(this.PoseBlend) * Constants.JumpforceInfluence + (1-Constants.JumpforceInfluence);
				this.Lift = takeoffVelocity * windFactor * pressFactor;
				
				if (this.BeginnerControls)
				{
					// Beginners lose 5.5% of lift, but never drop below 70% of the ramp velocity
					// (default constants).
					float penalty = Constants.BeginnerPenalty;
					this.Lift *= penalty;
					if (this.Lift < takeoffVelocity * Constants.BeginnerMaxpenalty)
						this.Lift = takeoffVelocity * Constants.BeginnerMaxpenalty;
				}
				// The takeoff Z is stored in thousandths as an int.
				base.GetCurrentJump().JumpPosition = (int)(this.SplinePosition * 1000f);
				this.SetTakeoffOffset (-this.SplinePosition);
				
				// Perfect takeoff from edge
				if( this.RampFraction >= 1 && pressFactor <= (1-Constants.JumpforceInfluence))
				{
					this.SetTakeoffOffset (-1);
				}
				
				this.SetTakeoffSpeed (this.Lift);
				
				// Set first action to phi
				this.Phi = Constants.InitialPhi;
				this.flightStartFrame = this.GetFrameIndex();
				this.CurrentState = SkiJumperState.FLYING;
			}
			
			break;
		case SkiJumperState.FLYING:
			
			if (!this.AssistedJump)										// wenn nicht Sturz
			{
				this.TargetAngle += this.JumpInput * 0.1f;
			}
			
			// The target angle is kept within [Minangle, Maxangle].
			if (this.TargetAngle < Constants.Minangle)
			{
				this.TargetAngle = Constants.Minangle;
			}
			
			if (this.TargetAngle > Constants.Maxangle)
			{
				this.TargetAngle = Constants.Maxangle;
			}
			
			// Dampening
			float angleStep = (this.TargetAngle - this.CurrentAngle) * Constants.AngleDampeningFactor;
			// The step is a fraction of the gap, capped at the factor itself: a gap of 0.4 gives
			// 0.02, and a gap of 2 gives 0.1, cut to 0.05.
			angleStep = global::b.MathHelper.Clamp(angleStep, -Constants.AngleDampeningFactor, Constants.AngleDampeningFactor);
			this.CurrentAngle += angleStep;

			if ((this.GetFrameIndex() - this.flightStartFrame)%10 == 0)									// jede 10.Physik alle controls schlucken 
			{
				this.AngleHistory.Add(this.CurrentAngle);
			}
						
			// Interpolates the reference angles at ten steps per entry. After 23 flight steps:
			// index 2, next index 3, fraction 0.3; past the end, both indices clamp to the last
			// entry.
			if (this.ReferenceAngles != null && this.ReferenceAngles.Count > 0)
			{
				int index;
				index = (global::b.MathHelper.Min((this.GetFrameIndex() -this.flightStartFrame)/10, this.ReferenceAngles.Count-1));
				int nextIndex;
				nextIndex =(global::b.MathHelper.Min(index + 1, this.ReferenceAngles.Count-1));
			
				float fraction;
				fraction = ((this.GetFrameIndex() - this.flightStartFrame) % 10) * 0.1f;
				
				float referenceAngle;
				referenceAngle = this.ReferenceAngles[index] + (this.ReferenceAngles[nextIndex] - this.ReferenceAngles[index]) * fraction;

				float angleDeviation;
			    angleDeviation = this.CurrentAngle - referenceAngle;
				
				base.SetRunOffset(angleDeviation);
			}
			else
			{
				// Without references, an angle of -0.6 gives (-0.25)·2 = -0.5.
				base.SetRunOffset((this.CurrentAngle + 0.35f) * 2);
			}

			// The run offset is clamped to [-1, 1] and seeds the takeoff time, which the lateral
			// code below may raise in magnitude.
			base.SetRunOffset(MathHelper.Clamp (this.GetRunOffset(), -1, 1));
			base.SetTakeoffTime(this.GetRunOffset());
			
			// Lean and lateral drift are simulated only when BeginnerControls is false; otherwise
			// Lean is held at 0 and SideOffset keeps the 0 it got at takeoff.
			if (!this.BeginnerControls)
			{
				// Beginner leanfactor
				if (!this.AssistedJump)
				{
					this.Lean += this.CrouchInput * 0.001f;
				}
				
				// Lean decays toward zero in proportion to its square, then is clamped to
				// ±LeanFactor.
				this.Lean += -this.Lean * global::b.MathHelper.Abs(this.Lean) * Constants.LeanFactor;
				this.Lean = global::b.MathHelper.Clamp (this.Lean, -Constants.LeanFactor, Constants.LeanFactor);
				
				// Side- & Drift-Force
				this.LateralVelocity += this.WindDrift + this.Lean;
				
				// Calculate skihill border
				float border = Constants.BorderK * this.SplinePosition + Constants.BorderD;
				
				this.SideOffset = global::b.MathHelper.Clamp (this.SideOffset, -border, border);							// cut X, if over the hill
				
				float borderRatio;
				// The squared ratio to the border pushes back toward the center, growing from 0 at
				// the middle to SideforceFactor at the wall.
				borderRatio = this.SideOffset / border;
				borderRatio = global::b.MathHelper.Abs (borderRatio*borderRatio);

				// Acceleration grows quadradic from 0 at center to max at x from height - half width to middle
				float halfBorder = border * 0.5f;
				// 1 within half a border of the center, falling to 0 at the wall; e.g. border 6
				// and offset 4.5 give 1.5/3 = 0.5, squared to 0.25.
				float wallFactor = global::b.MathHelper.Clamp (border - global::b.MathHelper.Abs (this.SideOffset), 0, halfBorder) * (1f / halfBorder);
				wallFactor *= wallFactor;
			
				this.LateralVelocity += borderRatio * Constants.SideforceFactor * MathHelper.Sign(-this.SideOffset);					// Side accel in border mode
				
				// Wind from left and skier pushed left? -> decelerate to left wall
				if (this.SideOffset * this.LateralVelocity > 0)
				{
					// Outward speed is capped at wallFactor with its sign kept, so at the wall the
					// outward velocity becomes 0.
					float limitedVelocity =  global::b.MathHelper.Min(wallFactor, global::b.MathHelper.Abs(this.LateralVelocity)) * global::b.MathHelper.Sign(this.LateralVelocity);
					this.LateralVelocity = limitedVelocity;
				}	
				
				this.SideOffset += this.LateralVelocity;																			// integrate expZ 
				
				float drift;																					// drift factor for turn velocity slowdown
				// The squared, signed ratio to the border becomes the jump offset, and the takeoff
				// time is raised to at least that square.
				drift = global::b.MathHelper.Abs(this.SideOffset / border);
				
				base.SetJumpOffset(drift * drift * MathHelper.Sign(this.SideOffset));															// decelerate more, the more side drifting you have
				
				base.SetTakeoffTime(global::b.MathHelper.Max(global::b.MathHelper.Abs(base.GetTakeoffTime()), (drift * drift)));
			
				if (!this.CameraLocked)
				{
					// Each step of sideways offset costs speed: |SideOffset| × 0.005.
					this.Lift -= global::b.MathHelper.Abs(this.SideOffset * Constants.DriftSlowdown);
				}	
			}
			else
			{
				this.Lean = 0;
			}

			// Clamped and accumulated for GetSpeedScale.
			base.SetTakeoffTime(global::b.MathHelper.Clamp(base.GetTakeoffTime(), -1f, 1f));
			this.accumulatedRotation += global::b.MathHelper.Abs(base.GetTakeoffTime());
			this.rotationSampleCount++;
			
			// Both polynomials take the negated control angle; the drag factor slows the speed and
			// the lift factor bends Phi.
			float dragFactor; dragFactor = this.EvaluateKwPolynomial(-this.CurrentAngle);
			float liftFactor; liftFactor = this.EvaluateKaPolynomial(-this.CurrentAngle);
			this.IntegrateFlight(ref this.SplinePosition, ref this.SplineHeight, ref this.Lift, ref this.Phi, dragFactor, liftFactor); // Parabel + Vertikalspeed

			this.StartSpeed = this.Lift;
			this.PositionTo.X = this.SideOffset;
			this.PositionTo.Z = this.SplinePosition;
			this.PositionTo.Y = this.SplineHeight;
			

			float pitch;
			// With an angle of -0.6 the pitch is 3°; roll is Lean·1000°, which is ±10° at the Lean
			// clamp of 0.01.
			pitch = -15 - this.CurrentAngle * 30;
			Quaternion pitchRotation; pitchRotation = Quaternion.AngleAxis(pitch, Vector3.left);
			Quaternion rollRotation; rollRotation = Quaternion.AngleAxis(-this.Lean * 1000, Vector3.forward);
			this.RotationTo = new RotationTrack(pitchRotation * rollRotation);

			// Maps lift factors 0.003–0.007 and drag factors 0.0025–0.0065 onto 0–1 blends.
			this.PhaseBlend = global::b.MathHelper.Clamp ((liftFactor * 1000 - 3) / 4, 0, 1);
			this.FlightProgress = global::b.MathHelper.Clamp ((dragFactor * 1000 - 2.5f) / 4, 0, 1);

			// Apply turbulence
			PositionTrack snowPoint; snowPoint = this.SnowSpline.SplineInterp.GetNearestPoint(this.PositionTo);
			this.SetHeightAboveSnow(this.PositionTo.Y - snowPoint.Y);
			
			float snowDistance;
			snowDistance = this.SnowSpline.SplineInterp.GetDistanceAlong(snowPoint);
			
			float noiseInput;
			// Noise advances with distance along the snow at 0.1 per unit.
			noiseInput = snowDistance * 0.1f;
			
			// Wind effects
			float windNoise =  this.WindNoiseSampler.Noise1D(noiseInput);
			// NaN noise and a locked camera both skip the wind wobble.
			if (!float.IsNaN(windNoise) && !this.CameraLocked)
			{
				float windFactorScale;
				// Wind results in turbulence effect (wobble)
				windFactorScale = Constants.WindfactorMin + global::b.MathHelper.Abs (base.GetCurrentJump().WindForce) * Constants.WindfactorK;
				this.WindDrift += windNoise * Constants.WindModulate * windFactorScale * this.WindModifierHorizontal;

				// Wind erffects jump angle
				if (!this.BeginnerControls)
				{
					// Offsetting the input by 300 samples a different stretch of the same noise
					// for the vertical wobble.
					this.TargetAngle += this.WindNoiseSampler.Noise1D(noiseInput + 300) * 0.1f * windFactorScale * this.WindModifierVertical;
				}
			}

			// Check for landung level
			if( this.GetJumpLanded() <= 0 )
			{
				// Touchdown is at or below the snow surface.
				this.CurrentState = SkiJumperState.LANDING;
				this.LandingProgress = snowDistance / this.SnowSpline.SplineInterp.Length;
				
				this.LandingStart = this.LandingProgress;
				
				float landingTime;
				// Converts the flight speed into a spline fraction per second: length 120 at speed
				// 24 gives 1/5 = 0.2.
				landingTime = this.SnowSpline.SplineInterp.Length / this.Lift;
				
				this.LandingSpeedCurrent = 1f / landingTime;

				this.LandingStartSpeed = this.LandingSpeedCurrent;
				this.LandingSideOffset = this.SideOffset;		
												
				// Puts the snow spline into ONCE mode, which LANDING checks to keep the side
				// offset.
				this.SnowSpline.SplineInterp.PlayOnce ();
				
				RotationTrack landingRotation;

				landingRotation = default(RotationTrack);

				this.SnowSpline.SplineInterp.Sample (this.LandingProgress, out snowPoint, out landingRotation);

				int score;
			    // Truncated LandingBlend percentage; below MinScore (15) non-beginners crash, and
			    // an already assisted jump crashes regardless.
			    score = (int)(this.LandingBlend * 100); 
				this.AssistedJump = this.AssistedJump || (score < Constants.MinScore && !this.BeginnerControls);
				if (this.AssistedJump)
				{
					this.CurrentState = SkiJumperState.CRASH;
					this.CrashTime = this.GetPhysicTime ();							// Cache the time of crash
					
					if (SkierObject)
					{
						this.SkierObject.animation.Stop();
						foreach (Rigidbody body in this.SkierObject.GetComponentsInChildren( typeof(Rigidbody) ))
						{
							body.isKinematic = false;
							body.detectCollisions = true;
							// Bodies inherit the last step's displacement divided by the step
							// delta, so the ragdoll continues the flight motion.
							body.velocity = ((this.PositionTo - this.PositionFrom) * (1f/this.GetPhysicStepDelta())).ToVector3();
						}
					}
				}
				else
				{
					this.CurrentState = SkiJumperState.LANDING;
					// GetJumpOffset must run here so that LANDING has its end fraction and target
					// speed.
					this.JumpDistance = snowDistance;
					base.GetCurrentJump().LandingTelemarkPoints = score;
					base.GetCurrentJump().LandingPoints = Constants.LandingPoints;		// points for landing
					this.GetJumpOffset();
				}
				
				// Scoring runs for both crash and clean landings.
				this.ComputeScore();
			}

			// Once set, angle input stops and the next touchdown goes to CRASH.
			if (this.LandingTimer > 1f && !this.AssistedJump)
			{
			    this.AssistedJump = true;
			}
			
			break;
		case SkiJumperState.LANDING:
		case SkiJumperState.LANDING_DONE:
			
			// Before the end fraction, speed blends linearly toward LandingSpeed and the side
			// offset shrinks to 0. Start 0.4, end 0.9, progress 0.65 gives a blend of 0.5, so the
			// offset is halved.
			if (this.LandingProgress < this.LandingSplineEnd)
			{
				float landingBlend;
				landingBlend = (this.LandingProgress - this.LandingStart) / (this.LandingSplineEnd - this.LandingStart);
				
				this.LandingSpeedCurrent = this.LandingStartSpeed + (this.LandingSpeed - this.LandingStartSpeed) * landingBlend;
				this.SideOffset = this.LandingSideOffset - this.LandingSideOffset * landingBlend;
			}
			else
			{
				this.FinishDelay = 0;
				this.CurrentState = SkiJumperState.FINISH;
			}
		
			this.LandingProgress += this.GetPhysicStepDelta() * this.LandingSpeedCurrent;

			this.SnowSpline.SplineInterp.Sample (this.LandingProgress, out this.PositionTo, out this.RotationTo);

			// The offset is kept only while the spline is in ONCE mode and short of its end;
			// otherwise the jump finishes.
			if (this.SnowSpline.SplineInterp.GetMode() == SplineInterpolatorBase.EState.ONCE && this.LandingProgress < 1f)
			{
				this.PositionTo.X += this.SideOffset;
			}
			else
			{
				this.CurrentState = SkiJumperState.FINISH;
			}

			this.ElapsedTime += this.GetPhysicStepDelta();
			// Two seconds after touchdown, a landing state ordered below LANDING_DONE advances to
			// it, and the angle history is cleared.
			if (this.CurrentState < SkiJumperState.LANDING_DONE)
			{
				if (this.ElapsedTime > 2)									// 2 sekunden warten bei Stehanimation
				{
					this.CurrentState= SkiJumperState.LANDING_DONE;
					this.AngleHistory.Clear();
				}
			}
			break;
		case SkiJumperState.FINISH:
		case SkiJumperState.DONE:
			
			if (this.CurrentState < SkiJumperState.DONE)
			{
				// DONE follows once the ramp spline's progress reaches 95%.
				if (this.RampSpline.GetProgress () >= 0.95f)	// 95% of finished jumping animation
				{
					this.CurrentState = SkiJumperState.DONE;
				}
			}		
			break;
		case SkiJumperState.FALLING:
			break;		
		case SkiJumperState.CRASH:

			// From 1.5 s after the crash, each step damps free bodies by 5% in velocity and 20% in
			// angular velocity, and freezes any body slower than 0.1.
			if (this.CrashTime + 1.5f < this.GetPhysicTime () && this.CrashTime >= 0 && this.SkierObject)					// 1.5 Sekunden nach Absturz alle Rigidbodies freigeben
			{
				this.SkierObject.animation.Stop ();
				foreach (Rigidbody crashBody in this.SkierObject.GetComponentsInChildren( typeof( Rigidbody ) ))
				{
					if (!crashBody.isKinematic)
					{
						crashBody.velocity	= crashBody.velocity * 0.95f;
						crashBody.angularVelocity	= crashBody.angularVelocity * 0.8f;
						if (crashBody.velocity.magnitude < 0.1f)
						{
			  				crashBody.isKinematic = true;			// and stop intgrating
						}
					}
				}
			}
			
			// After 3 s the model is hidden and control returns from the replay camera to the
			// camera controller.
			if (this.CrashTime + 3 < this.GetPhysicTime () && this.CrashTime >= 0)						// 3 Sec deactivate jumper
			{
				if (this.SkierModel && this.SkierModel.active)
				{										 
                    this.SkierModel.SetActiveRecursively(false);
				}
				
				JumpRaceState raceState = State.GetState<JumpRaceState>();
				if(raceState.GetReplayCamera() != null)
				{
					raceState.GetCameraController().SetActive(true);
					raceState.GetReplayCamera().Enabled = false;
				}
			}
			break;
		}
		
		// Recorded after all transitions of this step.
		this.PreviousState = this.CurrentState;
	}

		/// <summary>
		/// Clamps to [0, 1] and maps onto a quarter sine: 0.5 gives about 0.707, and 1 gives 1.
		/// </summary>
		protected float EaseOut (float value)
		{
			value = global::b.MathHelper.Clamp ( value, 0, 1 ) * (1.5707964f);
			return global::b.MathHelper.Sin ( value );
		}
		
		/// <summary>
		/// Converts radians to degrees and evaluates a quartic with signs + + − − + on the five
		/// KaFactor entries; at 0° it returns 0.0036, which gives a PhaseBlend of 0.15.
		/// </summary>
		protected float EvaluateKaPolynomial (float angle)
		{
			float degrees = angle * 180 / (float) (Math.PI);
			double result = Constants.KaFactor[0] + Constants.KaFactor[1] * degrees - Constants.KaFactor[2] * degrees * degrees - Constants.KaFactor[3] * global::b.MathHelper.Pow (degrees, 3) + Constants.KaFactor[4] * global::b.MathHelper.Pow (degrees, 4);
			return (float)result;
		}

		/// <summary>
		/// Same conversion, with signs + − + − + on KwFactor; at 0° it returns 0.0025, which gives
		/// a FlightProgress of 0.
		/// </summary>
		protected float EvaluateKwPolynomial (float angle)
		{
			float degrees = angle * 180 / (float) (Math.PI);
			double result = Constants.KwFactor[0] - Constants.KwFactor[1] * degrees + Constants.KwFactor[2] * degrees * degrees - Constants.KwFactor[3] * degrees * degrees * degrees + Constants.KwFactor[4] * global::b.MathHelper.Pow (degrees, 4);
			return (float)result;
		}
		
		/// <summary>
		/// One explicit Euler step: all four increments use the old values before any is written. A
		/// positive angle descends, and the speed must be nonzero because the angle rate divides by
		/// it.
		/// </summary>
		protected void IntegrateFlight (ref float distance, ref float height, ref float speed, ref float angle, float dragFactor, float liftFactor)
		{
			float distanceStep = speed * global::b.MathHelper.Cos (angle) * this.GetPhysicStepDelta ();
			float heightStep = -speed * global::b.MathHelper.Sin (angle) * this.GetPhysicStepDelta ();
			float speedStep = (Constants.G * global::b.MathHelper.Sin (angle) - dragFactor * speed * speed) * this.GetPhysicStepDelta ();
			float angleStep = (Constants.G * global::b.MathHelper.Cos (angle) - liftFactor * speed * speed) / speed * this.GetPhysicStepDelta ();
			
			distance = distance + distanceStep;
			height = height + heightStep;
			speed = speed + speedStep;
			angle = angle + angleStep;
		}
		
		protected void GetJumpOffset()
		{
			// The end fraction comes from the third-to-last snow point and the start fraction from
			// the second-to-last.
			int lastIndex = this.SnowSpline.SplineInterp.GetPointCount() - 1;
			this.LandingSplineEnd = this.SnowSpline.SplineInterp.GetPointFraction(lastIndex - 2);
			this.LandingSplineStart = this.SnowSpline.SplineInterp.GetPointFraction(lastIndex - 1);
			
			this.ReferenceSpeed = this.RampSpline.Speed;
			// Rescales ramp spline speed by the length ratio: 0.1 on a 100-unit ramp with a
			// 200-unit snow spline gives 0.05.
			this.LandingSpeed = this.ReferenceSpeed * this.RampSpline.SplineInterp.Length / this.SnowSpline.SplineInterp.Length;
		}
	}
}
