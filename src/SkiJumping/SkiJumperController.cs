/*
 * Runs one ski jumper through a jump: Update advances a fixed-step physics loop from wall-clock
 * time and blends the skier between two tracked poses, while UpdatePhysics reads input events from
 * the current jump's timeline and steps a state machine. The constructor looks up scene objects,
 * then Start resets the jump and BeginWind seeds the wind before the jumper launches. ComputeScore
 * turns the result into scores and adds it to the round. In replay mode the jump comes from the
 * round's stored list and its recorded checkpoints are compared against the simulated positions.
 */
namespace SkiJumping
{
    using App.Ads;
    using b;
    using c;
    using global::B;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class SkiJumperController
    {
        public bool BeginnerControls;
        public JumperCamera JumpEffects;
        public XmlAppJumperConstants Constants;
        public PositionTrack PositionFrom;
        public RotationTrack RotationFrom;
        public float FlightProgress;
        public float GlideProgress;
        public DSplineController RampSpline;
        public bool WindEnabled;
        public DSplineController SnowSpline;
        public float CrouchInput;
        public float JumpInput;
        public bool AssistedJump;
        public float JumpDistance;
        public float PoseBlend;
        public SkiJumperState CurrentState;
        public int JumpMeters;
        public float LandingBlend;
        public float PhaseBlend;
        public PositionTrack PositionTo;
        public RotationTrack RotationTo;
        public bool CameraLocked;
        public float InterpolationFactor;
        public GameObject Edge540Marker;
        public DSplineController RampSplineController;
        public GameObject RootBoneObject;
        public GameObject SkierModel;
        public GameObject SkierObject;
        public float StartSpeed;
        public GameObject WindsockObject;
        public Windsock WindsockComponent;
        public GameObject[] Skiers = new GameObject[0];
        private Telemetry telemetry;
        /// <summary>
        /// Set once the jump input is seen released; a press only counts on a released-to-held
        /// edge.
        /// </summary>
        private bool inputReleased;
        protected bool PowerCharging;
        /// <summary>
        /// Wall-clock time in seconds that the physics loop catches up to, capped per frame.
        /// </summary>
        private float elapsedTime;
        private float windDirection;
        private float windValue;
        private List<DressCustomizer> dressCustomizers;
        private float flyingTime;
        protected bool JumpHeld;
        private float jumpPowerTime;
        protected SkiJumperAnimator Animator;
        protected float LandingTimer;
        protected JumpRaceState Timing;
        private JumpSimulationState simulationState;
        private float windPoints;
        /// <summary>
        /// Seeded in BeginWind; every wind change draws from it, so a replay with the same seed
        /// repeats them.
        /// </summary>
        private SeededRandom random;
        /// <summary>
        /// Time.time when the start sequence began; ComputeScore adds the elapsed milliseconds to
        /// the round total.
        /// </summary>
        private float startTime;
        private JumpData currentJump;
        private bool jumpLanded;
        /// <summary>
        /// Fixed at construction; switches between recording a new jump and replaying a stored one.
        /// </summary>
        private bool replayMode;
        private float takeoffTime;
        private float jumpOffset;
        private float runOffset;
        /// <summary>
        /// Count of physics steps taken; with PhysicStepSize steps per second it defines physics
        /// time and keys timeline events and checkpoints.
        /// </summary>
        private int frameIndex;
        private JumpResult currentRound;
        private float progress;
        /// <summary>
        /// Value the wind drifts toward before it turns; starts at 80 and is redrawn in UpdateWind.
        /// </summary>
        private float windTarget = 80f;
        private Vector3 startPosition = Vector3.zero;
        private Quaternion startRotation = Quaternion.identity;

        /// <summary>
        /// SetCurrentRound must run before Customize, which reads the round's appearance; scene
        /// objects are found by fixed names.
        /// </summary>
        public SkiJumperController(XmlAppJumperConstants _constants, GameObject _skier, JumpResult _round, bool _replayMode)
        {
            this.Constants = _constants;

            // Shared states are fetched once here and reused by UpdatePhysics and ComputeScore.
            this.simulationState = State.GetState<JumpSimulationState>();
            this.Timing = State.GetState<JumpRaceState>();
            this.telemetry = State.GetState<Telemetry>();
            this.SetCurrentRound(_round);
            this.SetReplayMode(_replayMode);
            if (_skier != null)
            {
                this.SkierModel = _skier.transform.Find("SkierModel").gameObject;
            }
            if (this.SkierModel != null)
            {
                this.SkierObject = this.SkierModel.transform.Find("SkierOffset").Find("Skier").gameObject;
            }
            if (this.SkierObject != null)
            {
                this.RootBoneObject = this.SkierObject.transform.Find("RootBone").gameObject;
            }
            this.Edge540Marker = GameObject.Find("Edge540");
            if (this.JumpEffects != null)
            {
                this.JumpEffects.Reset();
            }
            this.RampSplineController = (DSplineController)GameObject.Find("RampCurve").GetComponent("DSplineController");
            this.RampSpline = (DSplineController)GameObject.Find("FinishCurve").GetComponent("DSplineController");
            this.SnowSpline = (DSplineController)GameObject.Find("SnowCurve").GetComponent("DSplineController");
            //We store the first points of the splines to make interpolations.
            this.startPosition = this.RampSplineController.SplineInterp.GetPointPosition(1).ToVector3();
            this.startRotation = this.RampSplineController.SplineInterp.GetPointRotation(1).ToQuaternion();
            this.Animator = new SkiJumperAnimator(this);

            this.WindsockObject = GameObject.Find("Windsock");
            this.WindsockComponent = this.WindsockObject == null ? null : this.WindsockObject.GetComponent<Windsock>();
            // Customize below needs these dress customizers; without any, or without a
            // JumperAppearance, it changes nothing.
            this.dressCustomizers = State.GetState<JumpRaceState>().AddNodes<DressCustomizer>(_skier);
            this.Customize();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public JumpData GetCurrentJump()
        {
            return this.currentJump;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetCurrentJump(JumpData _currentJump)
        {
            this.currentJump = _currentJump;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetJumpLanded()
        {
            return this.jumpLanded;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetJumpLanded(bool _jumpLanded)
        {
            this.jumpLanded = _jumpLanded;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsReplayMode()
        {
            return this.replayMode;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetReplayMode(bool _replayMode)
        {
            this.replayMode = _replayMode;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public float GetTakeoffTime()
        {
            return this.takeoffTime;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetTakeoffTime(float _takeoffTime)
        {
            this.takeoffTime = _takeoffTime;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual float GetSpeedScale()
        {
            return 1f;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public float GetJumpOffset()
        {
            return this.jumpOffset;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetJumpOffset(float _jumpOffset)
        {
            this.jumpOffset = _jumpOffset;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public float GetRunOffset()
        {
            return this.runOffset;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetRunOffset(float _runOffset)
        {
            this.runOffset = _runOffset;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFrameIndex()
        {
            return this.frameIndex;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetFrameIndex(int _frameIndex)
        {
            this.frameIndex = _frameIndex;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public JumpResult GetCurrentRound()
        {
            return this.currentRound;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetCurrentRound(JumpResult _currentRound)
        {
            this.currentRound = _currentRound;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public float GetProgress()
        {
            return this.progress;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetProgress(float _progress)
        {
            this.progress = _progress;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected float GetPhysicTime()
        {
            // PhysicStepSize is steps per second: with 50, frame index 120 is 2.4 s of physics
            // time.
            return (float)this.GetFrameIndex() / this.Constants.PhysicStepSize;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected float GetPhysicStepDelta()
        {
            return 1f / this.Constants.PhysicStepSize;
        }

        /**
         * <summary>
         * Setting up endscore. 
         * </summary>
         */
        protected virtual void ComputeScore()
        {
            // The K-point threshold picks the normal or flying table for both base points and
            // points per meter.
            float _scorePoints = this.JumpMeters < this.Constants.KpointTreshold ? this.Constants.PointsBaseNormal : this.Constants.PointsBaseFlying;
            float _scorePointsPerMeter = this.JumpMeters < this.Constants.KpointTreshold ? this.Constants.PointsPerMeterNormal : this.Constants.PointsPerMeterFlying;
            // Distance kept in thousandths of a meter, truncated: 125.5 m becomes 125500.
            int _jumpDistance = (int)(this.JumpDistance * 1000f);
            // Offset from JumpMeters in meters: with JumpMeters 120000 and distance 125500 it is
            // 5.5, so with 60 base points and 1.8 per meter the jump scores 69.9, floored at 0.
            float _distanceFromK = (_jumpDistance - this.JumpMeters) / 1000f;
            float _scoreJump = _scorePoints + _distanceFromK * _scorePointsPerMeter;
            _scoreJump = MathHelper.Max(0f, _scoreJump);
            // Telemark points weigh 1.2 and plain landing points 0.8, divided by 200: 100 of each
            // gives 1.0, the full MaxJudgesScore.
            float _landingCoef = (this.GetCurrentJump().LandingPoints * 0.8f + this.GetCurrentJump().LandingTelemarkPoints * 1.2f) / 200f;
            float _scoreJudges = this.Constants.MaxJudgesScore * _landingCoef;
            // Both parts are stored in thousandths, so FinalScore is their sum in the same unit.
            this.GetCurrentJump().ScoreJumpDistance = (int)(_scoreJump * 1000f);
            this.GetCurrentJump().ScoreJudges = (int)(_scoreJudges * 1000f);
            DebugLog.LogWarning(LogCat.PHYSICS, "kLineOffset: " + _distanceFromK);
            DebugLog.LogWarning(LogCat.PHYSICS, "score jump: " + this.GetCurrentJump().ScoreJumpDistance);
            DebugLog.LogWarning(LogCat.PHYSICS, "score judge: " + this.GetCurrentJump().ScoreJudges);
            this.GetCurrentJump().FinaleJumpDistance = _jumpDistance;
            this.GetCurrentJump().FinalScore = this.GetCurrentJump().ScoreJumpDistance + this.GetCurrentJump().ScoreJudges;
            // Live jumps join the round, which advances JumpCount through AddJump and adds time
            // and wind points; telemetry is sent only when the simulation state is not visible,
            // with distances in whole meters.
            if (!this.IsReplayMode())
            {
                this.GetCurrentRound().AddJump(this.GetCurrentJump());
                this.GetCurrentRound().TotalTime += (int)((Time.time - this.startTime) * 1000f);
                this.GetCurrentRound().WindPoints += (int)this.windPoints;
                if (!this.simulationState.IsVisible())
                {
                    int _revisionId = this.Timing.TrackId;
                    int _trackId = this.Timing.GetTournamentId();
                    int _eventTypeId = (int)this.Timing.GetWeather();
                    int _trackProbePoints = this.GetCurrentRound().TotalTime;
                    int _finalScore = _jumpDistance / 1000;
                    int _normalJumps = 1;
                    int _assistedJumps = 0;
                    if (this.AssistedJump)
                    {
                        _normalJumps = 0;
                        _assistedJumps = 1;
                    }
                    int _finalTrackDistance = _jumpDistance / 1000;
                    this.telemetry.GetDataStore().GetLiveData().AddJump(_revisionId, _trackId, _eventTypeId, this.Timing.GetRaceType(), _trackProbePoints, _finalScore, 1, _normalJumps, 0, 0, _finalTrackDistance, _assistedJumps);
                }
            }
            else
            {
                // In replay only the counter moves, so the next Reset loads the following recorded
                // jump.
                this.GetCurrentRound().JumpCount++;
            }
        }

        /// <summary>
        /// The WIND case calls this on a jump press; the startTime stored here feeds TotalTime in
        /// ComputeScore.
        /// </summary>
        public virtual void BeginStarting()
        {
            this.Animator.PlayStartSequence();
            this.CurrentState = SkiJumperState.STARTING;
            this.startTime = Time.time;
        }

        public virtual void BeginWind()
        {
            // The seed comes from values the saved round and jump keep, so replaying gives the
            // same wind; call after Reset so the current jump exists.
            this.random = new SeededRandom(this.GetCurrentRound().Credit + this.GetCurrentRound().JumpCount + this.GetCurrentJump().StartFrame);
            DebugLog.Log(LogCat.PHYSICS, "BeginnerControls: " + this.BeginnerControls, null);

            this.GetCurrentJump().BeginnerControls = this.BeginnerControls;
            // The first draw sets the starting wind, e.g. a draw of 0.25 gives -50; the second
            // draw picks the drift direction.
            this.GetCurrentJump().WindForce = (int)((this.random.NextFloat() - 0.5f) * 200f);
            this.windValue = this.GetCurrentJump().WindForce;
            this.windDirection = this.random.NextFloat() - 0.5f <= 0f ? -1f : 1f;
            if (this.WindsockComponent != null)
            {
                this.WindsockComponent.PauseRotation = true;
            }
            this.CurrentState = SkiJumperState.WIND;
        }

        protected virtual void Reset()
        {
            this.CurrentState = SkiJumperState.SITTING;
            if (this.Animator != null)
            {
                this.Animator.Reset();
            }
            // From and To start equal at the first spline point, so ApplyPose shows the start pose
            // whatever the blend.
            this.PositionFrom = new PositionTrack(this.startPosition);
            this.PositionTo = this.PositionFrom;
            this.RotationFrom = new RotationTrack(this.startRotation);
            this.RotationTo = this.RotationFrom;
            this.windPoints = 0f;
            this.PoseBlend = 0f;
            this.FlightProgress = 0f;
            this.PhaseBlend = 0f;
            this.AssistedJump = false;
            this.JumpDistance = 0f;
            this.inputReleased = false;
            this.jumpPowerTime = 0f;
            this.SetJumpLanded(false);
            this.LandingBlend = 0f;
            this.flyingTime = 0f;
            this.SetTakeoffTime(0f);
            this.SetRunOffset(0f);
            this.SetJumpOffset(0f);
            // Live mode starts a new JumpData; replay takes the stored jump at JumpCount, which
            // must be below the number of stored jumps, and rewinds its timeline cursors.
            if (!this.IsReplayMode())
            {
                this.SetCurrentJump(new JumpData());
                this.GetCurrentJump().StartFrame = Time.frameCount;
            }
            else
            {
                this.SetCurrentJump(this.GetCurrentRound().Jumps[this.GetCurrentRound().JumpCount]);
                this.GetCurrentJump().Timeline.SetEventCursor(0);
                this.GetCurrentJump().Timeline.SetCheckpointCursor(0);
                this.BeginnerControls = this.GetCurrentJump().BeginnerControls;
            }
            if (this.WindsockComponent != null)
            {
                this.WindsockComponent.DefaultAngle = 0f;
                this.WindsockComponent.PauseRotation = false;
            }
        }

        /// <summary>
        /// Reset runs before the prepare animation so the skier is back at the start pose.
        /// </summary>
        public void Start()
        {
            this.Reset();
            if (this.Animator != null)
            {
                this.Animator.PlayPrepareSequence();
            }
        }

        /// <summary>
        /// One fixed physics step; Update may call it several times per rendered frame, each
        /// followed by an animator update.
        /// </summary>
        protected virtual void UpdatePhysics()
        {
            PositionTrack _recorded;
            bool _isRecordingOK;

            // Live runs with the simulation not visible record a checkpoint every 100 physics
            // frames; replays and visible runs instead compare a stored checkpoint for this frame
            // and log any divergence.
            if (!this.IsReplayMode() && !this.simulationState.IsVisible())
            {
                if (this.GetFrameIndex() % 100 == 0)
                {
                    this.GetCurrentJump().Timeline.RecordCheckpoint(this.GetFrameIndex(), this.PositionFrom);
                }
            }
            else
            {
                _isRecordingOK = this.GetCurrentJump().Timeline.ReadCheckpoint(this.GetFrameIndex(), out _recorded);
                if (_isRecordingOK && _recorded != this.PositionFrom)
                {
                    DebugLog.LogError("Physic is asynchron! " + this.GetFrameIndex(), null);
                    DebugLog.LogError(_recorded.ToString(), null);
                    DebugLog.LogError(this.PositionFrom.ToString(), null);
                }
            }
            int i;
            float v;
            // Drains every event stored for this frame index: code 0 sets the held flag (value 1
            // means held), 1 the crouch input and 2 the jump input.
            for (bool fetched = this.GetCurrentJump().Timeline.ReadEvent(this.GetFrameIndex(), out i, out v); fetched; fetched = this.GetCurrentJump().Timeline.ReadEvent(this.GetFrameIndex(), out i, out v))
            {
                switch (i)
                {
                    case 0:
                        this.JumpHeld = v == 1f;
                        break;
                    case 1:
                        this.CrouchInput = v;
                        break;
                    case 2:
                        this.JumpInput = v;
                        break;
                }
            }
            // A hold already active when the jump begins is ignored until it is released once.
            if (!this.inputReleased && !this.JumpHeld)
            {
                this.inputReleased = true;
            }
            bool _jumpPressed = false;
            if (this.inputReleased && this.JumpHeld)
            {
                _jumpPressed = true;
                this.inputReleased = false;
            }
            switch (this.CurrentState)
            {
                case SkiJumperState.SITTING:
                    break;
                case SkiJumperState.WIND:
                    if (_jumpPressed)
                    {
                        // Winds weaker than 15 either way are zeroed when the jumper starts.
                        if (MathHelper.Abs(this.GetCurrentJump().WindForce) < 15f)
                        {
                            this.GetCurrentJump().WindForce = 0;
                            this.SetWindEffect(0f);
                        }
                        if (this.WindsockComponent != null)
                        {
                            this.WindsockComponent.PauseRotation = false;
                        }
                        this.BeginStarting();
                    }
                    else
                    {
                        // Until the press, the wind drifts one step per physics frame.
                        this.UpdateWind();
                    }
                    break;
                case SkiJumperState.STARTING:
                    break;
                case SkiJumperState.RUNNING:
                    break;
                case SkiJumperState.JUMPING:
                    if (this.PowerCharging)
                    {
                        // Force runs from -1 at charge start to 0 at JumpPowerPeakTime and caps at
                        // 1 at twice that; PoseBlend peaks at 1 at the peak time. It is stored as
                        // percent, e.g. -100 at the start.
                        float _jumpForce = (this.jumpPowerTime - this.Constants.JumpPowerPeakTime) / this.Constants.JumpPowerPeakTime;
                        _jumpForce = MathHelper.Min(1f, _jumpForce);
                        this.GetCurrentJump().JumpForce = (int)(_jumpForce * 100f);
                        this.PoseBlend = 1f - MathHelper.Abs(_jumpForce);
                        this.jumpPowerTime += this.GetPhysicStepDelta();
                    }
                    break;
                case SkiJumperState.FLYING:
                    this.flyingTime += this.GetPhysicStepDelta();
                    // Landing can only be triggered while held after more than one second of
                    // physics time in the air; LandingBlend then rises to 1 at LandingPeakTime and
                    // falls back to 0.
                    if (this.JumpHeld && !this.GetJumpLanded() && this.flyingTime > 1f)
                    {
                        this.SetJumpLanded(true);
                        this.LandingTimer = 0f;
                        this.LandingBlend = 0f;
                    }
                    if (this.GetJumpLanded())
                    {
                        this.LandingBlend = (this.LandingTimer - this.Constants.LandingPeakTime) / this.Constants.LandingPeakTime;
                        this.LandingBlend = 1f - MathHelper.Abs(MathHelper.Min(1f, this.LandingBlend));
                        this.LandingTimer += this.GetPhysicStepDelta();
                    }
                    break;
                case SkiJumperState.LANDING:
                    break;
                case SkiJumperState.FINISH:
                    break;
                case SkiJumperState.DONE:
                    break;
                case SkiJumperState.CRASH:
                    break;
            }
            if (this.JumpEffects != null)
            {
                this.JumpEffects.Refresh();
            }
            // Incremented last, so the checkpoints and events above use this step's index.
            this.SetFrameIndex(this.GetFrameIndex() + 1);
        }

        /// <summary>
        /// Called per rendered frame; physics advances only in whole steps, and the leftover
        /// fraction blends the displayed pose.
        /// </summary>
        public virtual void Update()
        {
            // SITTING is the first state, so only it shows the start pose without running physics.
            if (this.CurrentState <= SkiJumperState.SITTING)
            {
                this.ApplyPose(1f);
                return;
            }
            float _deltaTime = Time.deltaTime;
            // Caps one frame's catch-up at 0.1 s to limit the steps run after a stall.
            if (_deltaTime > 0.1f)
            {
                _deltaTime = 0.1f;
            }
            this.elapsedTime += _deltaTime;
            float _pending = this.elapsedTime - this.GetPhysicTime();
            // Whole steps owed: with 50 steps per second, 0.07 s elapsed and 2 steps done, 0.03 s
            // pending gives 1 step and leaves an interpolation factor of 0.5.
            int fixedUpdateSteps = (int)(_pending * this.Constants.PhysicStepSize);

            if (DebugLog.IsFastForwardEnabled())
            {
                // Fast-forward forces 50 steps per call, letting physics run ahead of elapsed
                // time; the factor below then clamps to 0.
                fixedUpdateSteps = 50;
            }

            for (int j = 0; j < fixedUpdateSteps; j++)
            {
                this.UpdatePhysics();
                if (this.Animator != null)
                    this.Animator.Update();
            }
            this.InterpolationFactor = (this.elapsedTime - this.GetPhysicTime()) * this.Constants.PhysicStepSize;
            this.InterpolationFactor = Math.Max(0f, this.InterpolationFactor);
            this.InterpolationFactor = Math.Min(1f, this.InterpolationFactor);
            this.ApplyPose(this.InterpolationFactor);
        }

        private void UpdateWind()
        {
            float _windValueCurrent = this.windValue;
            // Once the wind passes its target in the current direction, it turns toward the sign
            // opposite its current value and draws a new target magnitude between 100 and -50,
            // e.g. a draw of 0.2 gives 70 before the sign is applied.
            if (this.windDirection >= 0f && _windValueCurrent > this.windTarget || this.windDirection < 0f && _windValueCurrent < this.windTarget)
            {
                this.windDirection = (_windValueCurrent <= 0f) ? 1f : -1f;
                float _targetBlend = this.random.NextFloat();
                this.windTarget = _targetBlend * -50f + 100f * (1f - _targetBlend);
                this.windTarget *= this.windDirection;
            }
            // Draws below 0.3 leave the wind unchanged; others move it by five times the draw in
            // the current direction, clamped to ±100.
            float _windValueDelta = this.random.NextFloat();
            if (_windValueDelta < 0.3f)
            {
                _windValueDelta = 0f;
            }
            _windValueDelta *= this.windDirection;
            _windValueCurrent += _windValueDelta * 5f;
            _windValueCurrent = MathHelper.Min(100f, _windValueCurrent);
            _windValueCurrent = MathHelper.Max(-100f, _windValueCurrent);
            this.windValue = _windValueCurrent;
            this.GetCurrentJump().WindForce = (int)this.windValue;
            this.SetWindEffect(_windValueCurrent);
        }

        /// <summary>
        /// Blends position and rotation between the From and To tracks by alpha; nothing moves
        /// without a SkierModel.
        /// </summary>
        private void ApplyPose(float _alpha)
        {
            if (this.SkierModel != null)
            {
                Vector3 _vector = Vector3.Lerp(this.PositionFrom.ToVector3(), this.PositionTo.ToVector3(), _alpha);
                Quaternion _quaternion = Quaternion.Lerp(this.RotationFrom.ToQuaternion(), this.RotationTo.ToQuaternion(), _alpha);
                this.SkierModel.transform.position = _vector;
                this.SkierModel.transform.rotation = _quaternion;
            }
        }

        /// <summary>
        /// Tints each dress customizer with two shades built from the appearance's DressColor and
        /// applies its suit texture.
        /// </summary>
        private void Customize()
        {
            JumperAppearance _appearance = this.GetCurrentRound().Appearance as JumperAppearance;
            if (this.dressCustomizers != null && _appearance != null)
            {
                Color _c0 = DebugLog.ColorFromHsv(_appearance.DressColor, 0.8f, 1f);
                Color _c1 = DebugLog.ColorFromHsv(_appearance.DressColor, 1f, 0.5f);
                foreach (DressCustomizer _dc in this.dressCustomizers)
                {
                    _dc.Color0 = _c1;
                    _dc.Color1 = _c0;
                    _dc.DetailTexture = _appearance.Suit;
                    _dc.Update();
                }
            }
        }

        private void SetWindEffect(float _wind)
        {
            if (this.WindsockObject != null && this.WindsockComponent != null)
            {
                // Wind of ±100 maps to ±45 degrees about the downward axis, e.g. 50 gives 22.5.
                float windSockAngle = _wind / 100f * 45f;
                Quaternion _windsockRotation = Quaternion.AngleAxis(windSockAngle, new Vector3(0f, -1f, 0f));
                this.WindsockObject.transform.rotation = _windsockRotation;
                this.WindsockComponent.DefaultAngle = windSockAngle;
            }
        }

        /// <summary>
        /// Update compares states with &lt;=, so member order matters.
        /// </summary>
        public enum SkiJumperState
        {
            SITTING,
            WIND,
            STARTING,
            RUNNING,
            JUMPING,
            FLYING,
            LANDING,
            LANDING_DONE,
            FINISH,
            DONE,
            FALLING,
            CRASH
        }
    }
}
