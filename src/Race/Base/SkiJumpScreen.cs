/*
 * Runs the heads-up display for one ski jump by polling the active jumper's state every frame and
 * reacting once each time that state changes. OnEnable2 lays out the screen, sets which canvases
 * and ads show, starts the wind and records the current state. Update compares each frame's state
 * with that record. It then moves the wind ball, shows the takeoff speed on entering flight and
 * swaps it for the distance and stat bars on landing. It calls NavigateNext when the jump ends.
 * ShowStatBars is static and sizes every result bar against the width of the wind back image.
 */
using SkiJumping;
using B;
using c;
using Magic.Gui.Unity.Controls;
using System;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using SkiJumperState = SkiJumping.SkiJumperController.SkiJumperState;

namespace Race.Base
{
    public class SkiJumpScreen : State
    {
        public Canvas CanvasJumpInfo;
        public Canvas CanvasJumpNr;
        public Canvas CanvasStat;
        public Canvas CanvasWindBar;
        public Image ImageFlyBack;
        public Image ImageFlyMarker;
        public Image ImageWindBall;
        public Label LabelJumpInfo;
        public Label LabelJumpNr;
        protected JumperInput RaceInfo;
        /// <summary>
        /// State seen on the previous frame; each transition branch in Update runs only on the
        /// frame where the current state differs from it.
        /// </summary>
        private SkiJumperState previousState;
        private SkiJumpPhysics jumper;
        private JumpRaceState race;
        /// <summary>
        /// Timing value at which the second jump bar becomes empty; larger values are clamped to
        /// it.
        /// </summary>
        private const float MaxJumpTiming = 16f;

        public override void OnEnable2()
        {
            base.OnEnable2();
            this.ApplyLayout(GetState<JumpRaceState>().GetHudControl());
            this.race = GetState<JumpRaceState>();
            this.jumper = (SkiJumpPhysics) this.race.GetActiveJumper();
            // Seeding with the current state means a state the jumper is already in at enable time
            // does not count as a transition, so its one-time actions are skipped.
            this.previousState = this.jumper.CurrentState;
            this.CanvasJumpInfo.Visible = false;
            this.RaceInfo = this.race.GetReplayDirector();
            // The wind bar is shown when the jumper has no windsock object or uses beginner
            // controls.
            bool flag = (this.jumper.WindsockObject == null) || this.jumper.BeginnerControls;
            this.CanvasStat.Visible = false;
            this.CanvasWindBar.Visible = flag;
            this.jumper.BeginWind();
            this.CanvasJumpNr.Visible = this.race.GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT;
            if (this.CanvasJumpNr.Visible)
            {
                // The round index JumpCount counts from zero, so it is shown as 1/4 to 4/4.
                this.LabelJumpNr.SetText((this.race.GetActiveJumper().GetCurrentRound().JumpCount + 1).ToString() + "/4");
            }
            this.race.SetAdVisible("AdTop", false);
            this.race.SetAdVisible("AdBottom", true);
            this.race.SetAdVisible("AdResult", false);
        }

        public override void OnBackRequested(ref bool k)
        {
            // Exit is always allowed; the hint is added only when race.IsGamePaused() is false.
            k = true;
            if (!this.race.IsGamePaused())
            {
                this.AddHintIfNeeded();
            }
        }

        public override void Update()
        {
            base.Update();
            // R jumps back to the race start menu with SkipToRace set; the early return leaves
            // previousState unchanged.
            if (global::UnityEngine.Input.GetKeyUp(KeyCode.R))
            {
                GetState<RaceStartMenuState>().SkipToRace = true;
                this.ChangeState<RaceStartMenuState>();
                return;
            }
            SkiJumperState bL = this.jumper.CurrentState;
            switch (bL)
            {
                case SkiJumperState.WIND:
                    {
                        // Maps WindForce from -100..100 across the bar width: -100 puts the ball at the
                        // left edge, 0 at the centre and 100 at the right edge; other values fall
                        // outside the bar.
                        float windX = this.CanvasWindBar.GetRect().x + this.CanvasWindBar.GetRect().width * (((SkiJumperController) this.jumper).GetCurrentJump().WindForce + 100) / 200f;
                        // Subtracting half the ball's width centres the ball on windX rather than
                        // putting its left edge there.
                        this.ImageWindBall.SetX(windX - this.ImageWindBall.GetRect().width / 2f);
                        break;
                    }
                case SkiJumperState.STARTING:
                    {
                        if (this.previousState != bL)
                        {
                            if (DebugLog.FE)
                            {
                                DebugLog.Log(LogCat.PHYSICS, "  Wind: " + ((SkiJumperController) this.jumper).GetCurrentJump().WindForce, null);
                            }
                            // On entering STARTING, the jump number and wind bar are hidden for
                            // the rest of the jump.
                            this.CanvasJumpNr.Visible = this.CanvasWindBar.Visible = false;
                        }
                        break;
                    }
                case SkiJumperState.RUNNING:
                case SkiJumperState.JUMPING:
                    break;
                case SkiJumperState.FLYING:
                    {
                        if (this.previousState != bL)
                        {
                            this.CanvasJumpInfo.Visible = true;
                            // The value is multiplied by 3.6 and shown with the unit km/h; for
                            // example, 25 gives "90.0 km/h".
                            this.LabelJumpInfo.SetText((this.jumper.GetTakeoffTime() * 3.6f).ToString("0.0 km/h"));
                            // Hides the takeoff speed 1.5 seconds after takeoff; the landing case
                            // calls Scheduler.CancelAll() before it shows the distance
                            // in the same label.
                            Scheduler.Schedule(new Action(this.HideJumpInfo), 1.5);
                            if (DebugLog.FE)
                            {
                                DebugLog.Log(LogCat.PHYSICS, "  Jump Position: " + (((SkiJumperController) this.jumper).GetCurrentJump().JumpPosition / 1000f), null);
                                DebugLog.Log(LogCat.PHYSICS, "  Jump Force: " + ((SkiJumperController) this.jumper).GetCurrentJump().JumpForce, null);
                            }
                        }
                        break;
                    }
                case SkiJumperState.LANDING:
                    if (this.previousState != bL)
                    {
                        // Cancelling here stops a pending HideJumpInfo call from the flight phase
                        // from hiding the distance text set just below.
                        Scheduler.CancelAll();
                        string str = this.jumper.JumpDistance.ToString("0.00 m");
                        this.LabelJumpInfo.SetText(str);
                        this.CanvasJumpInfo.Visible = true;
                        // The stat bars are resized first and the canvas layout is refreshed
                        // afterwards, so the new widths are laid out.
                        ShowStatBars(this.CanvasStat);
                        this.CanvasStat.RefreshLayout();
                        if (DebugLog.FE)
                        {
                            DebugLog.Log(LogCat.PHYSICS, "  Distance: " + (((SkiJumperController) this.jumper).GetCurrentJump().FinaleJumpDistance / 1000f), null);
                            DebugLog.Log(LogCat.PHYSICS, "  Landing points: " + ((SkiJumperController) this.jumper).GetCurrentJump().LandingTelemarkPoints, null);
                        }
                    }
                    break;

                case SkiJumperState.LANDING_DONE:
                case SkiJumperState.FINISH:
                case SkiJumperState.CRASH:
                    // All three end states route through NavigateNext once, on the frame the state
                    // is entered.
                    if (this.previousState != bL)
                    {
                        this.NavigateNext();
                    }
                    break;
            }
            // Updated after the switch so the next frame can tell whether the state changed.
            this.previousState = bL;
            if (((this.jumper != null) && (this.ImageFlyMarker != null)) && (this.ImageFlyBack != null))
            {
                if (DebugLog.FE)
                {
                    // GetRunOffset places the marker on the back image: -1 puts it at the top
                    // coordinate, 0 at the centre and 1 at the bottom coordinate.
                    this.ImageFlyMarker.SetY((this.ImageFlyBack.GetRect().y + (this.ImageFlyBack.GetRect().height / 2f)) + ((this.ImageFlyBack.GetRect().height / 2f) * this.jumper.GetRunOffset()));
                }
                else
                {
                    // Without DebugLog.FE, both the marker and its back image are hidden again on
                    // every frame.
                    this.ImageFlyMarker.Visible = this.ImageFlyBack.Visible = false;
                }
            }
        }

        /// <summary>
        /// Static so other screens can fill a stats canvas for the active jumper; it does nothing
        /// when either the jumper or the canvas is null.
        /// </summary>
        public static void ShowStatBars(Canvas k)
        {
            SkiJumpPhysics l = GetState<JumpRaceState>().GetActiveJumper() as SkiJumpPhysics;
            if ((l != null) && (k != null))
            {
                k.Visible = true;
                // Every bar is scaled from this width; if it has no value, every front bar gets a
                // null width and is hidden below.
                float? m = k.GetControlById<Image>("ImageStatBackWind").GetWidth();
                Image n = k.GetControlById<Image>("ImageStatFrontWind");
                Image o = k.GetControlById<Image>("ImageStatFrontJump1");
                Image p = k.GetControlById<Image>("ImageStatFrontJump2");
                Image q = k.GetControlById<Image>("ImageStatFrontFly");
                Image r = k.GetControlById<Image>("ImageStatFrontLand");
                Label s = k.GetControlById<Label>("LabelStatJump2");
                // A wind of 0 gives a full bar and a wind of ±100 gives an empty one; for example,
                // WindForce = -40 gives 60% of the back width.
                n.SetWidth(m.HasValue ?
                    new float?(m.Value * (1f - Math.Abs(((SkiJumperController) l).GetCurrentJump().WindForce) / 100f)) : 
                    new float?());

                // Same rule as the wind bar applied to JumpForce; for example, a JumpForce of 25
                // fills 75% of the back width.
                o.SetWidth(m.HasValue ?
                    new float?(m.Value * (1f - Math.Abs(((SkiJumperController) l).GetCurrentJump().JumpForce) / 100f)) : 
                    new float?());

                // For example, a timing of 4 gives 16 - 4 = 12, and dividing by 16 below gives 75%
                // of the back width; any timing of 16 or more gives zero.
                float? nullable3 = m.HasValue ?
                    new float?(m.Value * (MaxJumpTiming - Math.Min(MaxJumpTiming, l.GetCurrentJump()))) : 
                    new float?();

                p.SetWidth(nullable3.HasValue ?
                    new float?(nullable3.Value / MaxJumpTiming) :
                    new float?());

                // A speed scale of 0.3 leaves 70% of the back width, and a scale of 1 empties the
                // bar.
                q.SetWidth(m.HasValue ?
                    new float?(m.Value * (1f - l.GetSpeedScale())) : 
                    new float?());

                // LandingTelemarkPoints is read as a 0..100 score, so 80 landing points fill 80% of the width.
                float? nullable4 = m.HasValue ?
                    new float?(m.Value * ((SkiJumperController) l).GetCurrentJump().LandingTelemarkPoints) : 
                    new float?();

                float? nullable2 = nullable4 != null ?
                    new float?(nullable4.Value / 100f) : 
                    new float?();

                r.SetWidth(nullable2);

                // Each bar is shown only when it has a width above zero, so empty results leave no
                // sliver on screen.
                n.Visible = (n.GetWidth() != null) && (n.GetWidth().Value > 0f);
                o.Visible = (o.GetWidth() != null) && (o.GetWidth().Value > 0f);
                // A negative timing hides this bar even though its computed width would be
                // positive; the LabelStatJump2 label then shows in its place.
                p.Visible = (l.GetCurrentJump() >= 0f) && ((p.GetWidth() != null) && (p.GetWidth().Value > 0f));
                s.Visible = !p.Visible;
                q.Visible = (q.GetWidth() != null) && (q.GetWidth().Value > 0f);
                r.Visible = (r.GetWidth() != null) && (r.GetWidth().Value > 0f);
            }
        }

        /// <summary>
        /// The next state is RaceSetupState when the race is not training, the jump was neither
        /// assisted nor a replay, and it is not an unfinished tournament. In every other case the
        /// screen leaves for DisqualifiedState or JumpEndState, but only when the track is not
        /// ready.
        /// </summary>
        protected virtual void NavigateNext()
        {
            JumpRaceState raceMode = GetState<JumpRaceState>();
            bool flag = raceMode.GetRaceType() != Magic.Game.Common.User.RaceType.TRAINING;
            if (flag)
            {
                // Assisted or replayed jumps never lead on to race setup.
                flag = !raceMode.GetActiveJumper().AssistedJump && !raceMode.GetActiveJumper().IsReplayMode();
                // While JumpCount is below 4 the tournament continues, so the screen does not go to
                // results.
                if ((flag && raceMode.GetRaceType().Equals(Magic.Game.Common.User.RaceType.TOURNAMENT)) && (raceMode.GetActiveJumper().GetCurrentRound().JumpCount < 4))
                {
                    flag = false;
                }
            }
            // When the track is ready and the flag is false, no state change happens here; for
            // example, an unassisted tournament jump with JumpCount 2 goes to JumpEndState only if
            // IsTrackReady() is false.
            if (!flag)
            {
                if (!raceMode.IsTrackReady())
                {
                    if (raceMode.GetActiveJumper().AssistedJump)
                    {
                        this.ChangeState<DisqualifiedState>();
                    }
                    else
                    {
                        this.ChangeState<JumpEndState>();
                    }
                }
            }
            else
            {
                this.ChangeState<RaceSetupState>();
            }
        }

        protected virtual void AddHintIfNeeded()
        {
            // The paused state is added as a child only while the track is not ready.
            if (!this.race.IsTrackReady())
            {
                this.AddChild<RacePausedState>();
            }
        }

        /// <summary>
        /// Scheduled from the flight phase 1.5 seconds after takeoff to hide the speed text.
        /// </summary>
        private void HideJumpInfo()
        {
            this.CanvasJumpInfo.Visible = false;
        }
    }
}
