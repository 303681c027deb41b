/*
 * Drives the skier's legacy Animation component from the jump controller's state, once per frame
 * through Update. Reset puts the flight clips on upper layers as additive, disabled, zero-weight
 * and zero-speed. Those clips are the arms, forward lean, jump preparation, panic and approach
 * fail, and Update later poses them by setting normalizedTime from crouch and jump input. Update
 * compares the current state with the last one it saw, so each state's entry actions run once. It
 * picks a landing clip from the landing's telemark points, and on FINISH it hands the skier model
 * to the ramp spline and brakes past the glide mark.
 */
using UnityEngine;

namespace SkiJumping
{
  public class SkiJumperAnimator
  {
    /// <summary>
    /// Landing points strictly above this play telemark, those above KacherlThreshold play kacherl,
    /// and 33 or less play rodeln.
    /// </summary>
    public const int TelemarkThreshold = 83;

    public const int KacherlThreshold = 33;

    public bool BrakeStarted;

    public bool FlyAnimStarted;

    /// <summary>
    /// Attached to the skier model on FINISH and detached by Reset; rampSplineController is a
    /// separate reference, released when flight starts.
    /// </summary>
    private DSplineController rampSpline;

    private SkiJumperController jumper;

    /// <summary>
    /// Updated only when the skier object exists, so state changes while it is missing are not
    /// seen.
    /// </summary>
    private SkiJumperController.SkiJumperState lastState;

    private DSplineController rampSplineController;

    /// <summary>
    /// Keeps the approach clip from being restarted every frame after landing is detected.
    /// </summary>
    private bool approachStarted;

    /// <summary>
    /// Mobile maps input straight to arm poses instead of through the smoothed desktop path.
    /// </summary>
    private bool isMobile;

    public SkiJumperAnimator(SkiJumperController jumper)
    {
      this.jumper = jumper;
      this.rampSplineController = this.jumper.RampSplineController;
      this.rampSpline = this.jumper.RampSpline;
      if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
      {
        this.isMobile = true;
      }
    }

    public void ResetState()
    {
      this.Reset();
    }

    public void PlayStartSequence()
    {
      if (this.jumper.SkierObject == null)
      {
        return;
      }
      // Cross-fades into standing up, then queues the push and the skiing loop to follow in that
      // order.
      this.jumper.SkierObject.animation.CrossFade("startStandup", 0.5f);
      this.jumper.SkierObject.animation.PlayQueued("startPush");
      this.jumper.SkierObject.animation.PlayQueued("ski");
    }

    public void Reset()
    {
      // SITTING as last state makes the next Update treat its state as newly entered, so entry
      // actions run again.
      this.lastState = SkiJumperController.SkiJumperState.SITTING;
      this.FlyAnimStarted = false;
      this.BrakeStarted = false;
      this.approachStarted = false;
      this.rampSpline.ControlledObject = null;
      if (this.jumper.SkierObject == null)
      {
        return;
      }
      this.jumper.SkierObject.animation.Stop();
      this.jumper.SkierObject.animation["jump"].speed = 3f;
      // Layer 10 places the flight overlays above the base clips, and additive blending adds them
      // on top of whatever base clip plays; fly_panic sits higher on layer 11.
      this.jumper.SkierObject.animation["fly_leftArm"].layer = 10;
      this.jumper.SkierObject.animation["fly_rightArm"].layer = 10;
      this.jumper.SkierObject.animation["fly_forward"].layer = 10;
      this.jumper.SkierObject.animation["fly_leftArm"].blendMode = AnimationBlendMode.Additive;
      this.jumper.SkierObject.animation["fly_rightArm"].blendMode = AnimationBlendMode.Additive;
      this.jumper.SkierObject.animation["fly_forward"].blendMode = AnimationBlendMode.Additive;
      // An AnimationState converts to false when the clip is absent, so models without
      // approach_fail skip it here and in Update.
      if (this.jumper.SkierObject.animation["approach_fail"])
      {
        this.jumper.SkierObject.animation["approach_fail"].blendMode = AnimationBlendMode.Additive;
        this.jumper.SkierObject.animation["approach_fail"].layer = 10;
        this.jumper.SkierObject.animation["approach_fail"].enabled = false;
      }
      this.jumper.SkierObject.animation["fly_leftArm"].enabled = false;
      this.jumper.SkierObject.animation["fly_rightArm"].enabled = false;
      this.jumper.SkierObject.animation["fly_forward"].enabled = false;
      this.jumper.SkierObject.animation["fly_leftArm"].weight = 0f;
      this.jumper.SkierObject.animation["fly_rightArm"].weight = 0f;
      this.jumper.SkierObject.animation["fly_forward"].weight = 0f;
      // Zero speed keeps these clips from advancing with time, so Update uses each clip's
      // normalizedTime as a pose slider.
      this.jumper.SkierObject.animation["fly_leftArm"].speed = 0f;
      this.jumper.SkierObject.animation["fly_rightArm"].speed = 0f;
      this.jumper.SkierObject.animation["fly_forward"].speed = 0f;
      this.jumper.SkierObject.animation["jump_prepare"].layer = 10;
      this.jumper.SkierObject.animation["jump_prepare"].blendMode = AnimationBlendMode.Additive;
      this.jumper.SkierObject.animation["jump_prepare"].enabled = false;
      this.jumper.SkierObject.animation["jump_prepare"].weight = 0f;
      this.jumper.SkierObject.animation["jump_prepare"].speed = 0f;
      this.jumper.SkierObject.animation["startPush"].speed = 1.7f;
      this.jumper.SkierObject.animation["fly_panic"].enabled = false;
      this.jumper.SkierObject.animation["fly_panic"].weight = 0f;
      this.jumper.SkierObject.animation["fly_panic"].blendMode = AnimationBlendMode.Additive;
      this.jumper.SkierObject.animation["fly_panic"].layer = 11;
      if (this.jumper.Edge540Marker != null)
      {
        this.jumper.Edge540Marker.animation.Stop();
      }
    }

    public void PlayPrepareSequence()
    {
      if (this.jumper.SkierObject == null)
      {
        return;
      }
      this.jumper.SkierObject.animation.Play("startPrepare");
      // CompleteOthers waits for startPrepare to finish; Sample applies the first pose now rather
      // than at the next animation update.
      this.jumper.SkierObject.animation.PlayQueued("startWait", QueueMode.CompleteOthers);
      this.jumper.SkierObject.animation.Sample();
    }

    public void Update()
    {
      SkiJumperController.SkiJumperState state = this.jumper.CurrentState;
      if (this.jumper.SkierObject == null)
      {
        return;
      }
      float armInput;
      float leftArm;
      float rightArm;
      float leftTarget;
      float rightTarget;
      float blendSpeed;
      float leftDelta;
      float rightDelta;
      float maxStep;
      float forward;
      float forwardTime;
      float leftArmTime;
      float rightArmTime;
      int landingQuality;
      switch (state)
      {
        case SkiJumperController.SkiJumperState.STARTING:
          if (this.jumper.Edge540Marker != null)
          {
            this.jumper.Edge540Marker.animation.Play("Take 001");
          }
          break;
        case SkiJumperController.SkiJumperState.RUNNING:
          // Leg jitter begins only once both start clips have finished.
          if (!this.jumper.SkierObject.animation.IsPlaying("startStandup") && !this.jumper.SkierObject.animation.IsPlaying("startPush"))
          {
            this.jumper.SkierObject.animation.Blend("leg_jitter");
            this.jumper.SkierObject.animation["leg_jitter"].weight = 1f;
            this.jumper.SkierObject.animation["leg_jitter"].speed = 0.6f;
          }
          break;
        case SkiJumperController.SkiJumperState.JUMPING:
          if (this.lastState != state)
          {
            this.jumper.SkierObject.animation["jump_prepare"].enabled = true;
            this.jumper.SkierObject.animation["jump_prepare"].weight = 1f;
            // The preparation pose follows PoseBlend as a normalized time, on entry and on every
            // later frame.
            this.jumper.SkierObject.animation["jump_prepare"].normalizedTime = this.jumper.PoseBlend;
          }
          this.jumper.SkierObject.animation["leg_jitter"].weight = 1f;
          this.jumper.SkierObject.animation["leg_jitter"].speed = 0.6f;
          this.jumper.SkierObject.animation["jump_prepare"].normalizedTime = this.jumper.PoseBlend;
          break;
        case SkiJumperController.SkiJumperState.FLYING:
          if (this.lastState != state)
          {
            this.jumper.SkierObject.animation.Play("jump");
            this.jumper.SkierObject.animation.PlayQueued("fly");
            this.rampSplineController.ControlledObject = null;
          }
          if (!this.FlyAnimStarted)
          {
            // Until fly is playing, jump_prepare loses 0.1 weight per frame, not per second. Once
            // fly plays, that clip is switched off and the flight overlays turn on at full weight.
            this.jumper.SkierObject.animation["jump_prepare"].weight -= 0.1f;
            if (this.jumper.SkierObject.animation.IsPlaying("fly"))
            {
              this.FlyAnimStarted = true;
              this.jumper.SkierObject.animation["jump_prepare"].enabled = false;
              this.jumper.SkierObject.animation["jump_prepare"].weight = 0f;
              this.jumper.SkierObject.animation["fly_leftArm"].enabled = true;
              this.jumper.SkierObject.animation["fly_rightArm"].enabled = true;
              this.jumper.SkierObject.animation["fly_forward"].enabled = true;
              this.jumper.SkierObject.animation["fly_leftArm"].weight = 1f;
              this.jumper.SkierObject.animation["fly_rightArm"].weight = 1f;
              this.jumper.SkierObject.animation["fly_forward"].weight = 1f;
              this.jumper.SkierObject.animation["fly_forward"].normalizedTime = 0f;
              if (this.jumper.SkierObject.animation["approach_fail"])
              {
                this.jumper.SkierObject.animation["approach_fail"].weight = 1f;
              }
              this.jumper.SkierObject.animation["fly_panic"].enabled = true;
              this.jumper.SkierObject.animation.Play("fly_panic");
            }
          }
          if (!this.jumper.GetJumpLanded())
          {
            if (!this.isMobile)
            {
              // Desktop path: negated crouch input drives the arms, zeroed under beginner
              // controls, then scaled by 0.2 and clamped.
              float crouch = -this.jumper.CrouchInput;
              int controlFactor;
              if (this.jumper.BeginnerControls)
              {
                controlFactor = 0;
              }
              else
              {
                controlFactor = 1;
              }
              armInput = Mathf.Clamp(crouch * controlFactor * 0.2f, -1f, 1f);
              leftArm = this.jumper.SkierObject.animation["fly_leftArm"].normalizedTime;
              rightArm = this.jumper.SkierObject.animation["fly_rightArm"].normalizedTime;
              // Each arm's target is its time plus its side of armInput, minus 2 per second of
              // drift back to 0. The step toward the target is 25 per second times the gap, capped
              // at 2.5 per second. Example: dt 0.02 and CrouchInput -1 give armInput 0.2 and a
              // left target of 0.16. The raw step 0.08 is capped to 0.05, so the left arm moves
              // from 0 to 0.05 while the right stays at 0.
              leftTarget = Mathf.Clamp(leftArm + Mathf.Clamp01(armInput) - Time.deltaTime * 2f, 0f, 1f);
              rightTarget = Mathf.Clamp(rightArm + Mathf.Clamp01(-armInput) - Time.deltaTime * 2f, 0f, 1f);
              blendSpeed = Time.deltaTime * 25f;
              leftDelta = leftTarget - leftArm;
              rightDelta = rightTarget - rightArm;
              maxStep = blendSpeed * 0.1f;
              leftArm += Mathf.Clamp(blendSpeed * leftDelta, -maxStep, maxStep);
              rightArm += Mathf.Clamp(blendSpeed * rightDelta, -maxStep, maxStep);
              leftArm = Mathf.Clamp(leftArm, 0f, 1f);
              rightArm = Mathf.Clamp(rightArm, 0f, 1f);
              // Maps the lean time to -1..1, adds 0.2 times jump input, pulls the result 0.05
              // toward zero and maps it back. Example: from 0.5 with jump input 1 this gives 0.2,
              // then 0.15, so time 0.575. With no further input the lean drifts back toward 0.5 by
              // 0.025 per frame.
              forward = Mathf.Clamp((this.jumper.SkierObject.animation["fly_forward"].normalizedTime * 2f) - 1f + (this.jumper.JumpInput * 0.2f), -1f, 1f);
              forwardTime = ((forward < 0f ? Mathf.Clamp(forward + 0.05f, -1f, 0f) : Mathf.Clamp(forward - 0.05f, 0f, 1f)) * 0.5f) + 0.5f;
              this.jumper.SkierObject.animation["fly_leftArm"].normalizedTime = leftArm;
              this.jumper.SkierObject.animation["fly_rightArm"].normalizedTime = rightArm;
              this.jumper.SkierObject.animation["fly_forward"].normalizedTime = forwardTime;
            }
            else
            {
              if (!this.jumper.BeginnerControls)
              {
                // Mobile uses a 0.05 dead band on each side: crouch input 0.3 gives right arm 0.5
                // and left arm 0.
                leftArmTime = Mathf.Clamp((-this.jumper.CrouchInput - 0.05f) * 2f, 0f, 1f);
                rightArmTime = Mathf.Clamp((this.jumper.CrouchInput - 0.05f) * 2f, 0f, 1f);
                this.jumper.SkierObject.animation["fly_leftArm"].normalizedTime = leftArmTime;
                this.jumper.SkierObject.animation["fly_rightArm"].normalizedTime = rightArmTime;
              }
              // Jump input -1 maps to lean time 0 and 1 maps to 1.
              this.jumper.SkierObject.animation["fly_forward"].normalizedTime = (this.jumper.JumpInput * 0.5f) + 0.5f;
            }
            // Panic weight tracks the magnitude of the takeoff time only until landing is
            // detected.
            this.jumper.SkierObject.animation["fly_panic"].weight = Mathf.Abs(this.jumper.GetTakeoffTime());
          }
          // The approach clip starts once and ping-pongs; entering LANDING stops it.
          if (this.jumper.GetJumpLanded() && !this.jumper.SkierObject.animation.IsPlaying("approach") && !this.approachStarted)
          {
            this.jumper.SkierObject.animation.Play("approach");
            this.jumper.SkierObject.animation["approach"].wrapMode = WrapMode.PingPong;
            this.approachStarted = true;
          }
          // For assisted jumps, approach_fail restarts whenever it is not playing, with the
          // animation component re-enabled first.
          if (this.jumper.AssistedJump && !this.jumper.SkierObject.animation.IsPlaying("approach_fail"))
          {
            this.jumper.SkierObject.animation.enabled = true;
            this.jumper.SkierObject.animation.Play("approach_fail");
          }
          break;
        case SkiJumperController.SkiJumperState.LANDING:
        case SkiJumperController.SkiJumperState.LANDING_DONE:
          // Runs only on arrival from an earlier state, so moving from LANDING to LANDING_DONE
          // does not replay the landing.
          if (this.lastState < SkiJumperController.SkiJumperState.LANDING)
          {
            this.jumper.SkierObject.animation.Stop("approach");
            this.jumper.SkierObject.animation["fly_forward"].normalizedTime = 0f;
            this.jumper.SkierObject.animation["fly_leftArm"].normalizedTime = 0f;
            this.jumper.SkierObject.animation["fly_rightArm"].normalizedTime = 0f;
            this.jumper.SkierObject.animation["fly_leftArm"].enabled = false;
            this.jumper.SkierObject.animation["fly_rightArm"].enabled = false;
            this.jumper.SkierObject.animation["fly_forward"].enabled = false;
            this.jumper.SkierObject.animation["fly_leftArm"].weight = 0f;
            this.jumper.SkierObject.animation["fly_rightArm"].weight = 0f;
            this.jumper.SkierObject.animation["fly_forward"].weight = 0f;
            this.jumper.SkierObject.animation["fly_panic"].enabled = false;
            this.jumper.SkierObject.animation.Stop("fly_panic");
            // LandingTelemarkPoints is compared against the two thresholds to pick telemark, kacherl or a fall.
            landingQuality = this.jumper.GetCurrentJump().LandingTelemarkPoints;
            // The comparisons are strict: exactly 83 points gives kacherl and exactly 33 gives
            // rodeln.
            if (landingQuality > SkiJumperAnimator.TelemarkThreshold)
            {
              this.jumper.SkierObject.animation.Play("telemark");
            }
            else if (landingQuality > SkiJumperAnimator.KacherlThreshold)
            {
              this.jumper.SkierObject.animation.Play("kacherl");
            }
            else
            {
              this.jumper.SkierObject.animation.Play("rodeln");
            }
          }
          // Latched the first time finish_brake is seen playing, whichever branch started it.
          if (!this.BrakeStarted && this.jumper.SkierObject.animation.IsPlaying("finish_brake"))
          {
            this.BrakeStarted = true;
          }
          break;
        case SkiJumperController.SkiJumperState.FINISH:
          if (state != this.lastState)
          {
            // On entering FINISH the ramp spline takes over the skier model and restarts from an
            // offset along its path.
            this.rampSpline.ControlledObject = this.jumper.SkierModel;
            this.rampSpline.Reset();
            this.rampSpline.StartFrom(this.rampSpline.SplineInterp.GetPointFraction(2) * this.rampSpline.Speed);
          }
          if (!this.jumper.AssistedJump && !this.jumper.SkierObject.animation.IsPlaying("finish_brake"))
          {
            // Braking starts once the model's world z passes GlideProgress, and never for assisted
            // jumps.
            if (this.jumper.SkierModel.transform.position.z > this.jumper.GlideProgress)
            {
              this.jumper.SkierObject.animation.Play("finish_brake");
              this.BrakeStarted = true;
            }
          }
          break;
      }
      this.lastState = state;
    }
  }
}
