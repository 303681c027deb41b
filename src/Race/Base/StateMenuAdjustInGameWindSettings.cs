/*
 * Game states for the race flow of a ski-jumping game: loading and starting a race, pausing with a
 * resume countdown, searching for and playing back replays, submitting a finished jump, and the
 * tutorial steps. Most states queue server commands on the shared CommandDialog, open it with
 * AddChild, and read its results in OnChildClosed once it closes. They share data through
 * singletons fetched with State.GetState, chiefly JumpRaceState, and setters such as ReplayData,
 * IsRetry or JumpEndState's result fields must be filled before the state that reads them is
 * enabled. Control passes between states through ChangeState, and per-visit flags are cleared in
 * OnDisable2 so they only affect one visit.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.User;
using B;
using C;
using SkiJumping;
using c;
using UnityEngine;
using System;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Race.Base
{
    /// <summary>
    /// Asks the server to start a race before the jump screen opens: OnEnable2 queues a start
    /// command and opens the dialog, and OnChildClosed routes on its outcome.
    /// </summary>
    public class RaceLoadingState : State
    {
        /// <summary>
        /// Any closed child that is not a CommandDialog, or a dialog that failed, sends the player
        /// back to the start menu. A successful dialog with no RaceStartCommand result triggers no
        /// transition at all.
        /// </summary>
        public override void OnChildClosed(ControlNode child)
        {
            base.OnChildClosed(child);
            CommandDialog dialog = child as CommandDialog;
            if (dialog != null && !dialog.HasFailed())
            {
                JumpRaceState race = State.GetState<JumpRaceState>();
                RaceStartCommand command = dialog.GetCommand<RaceStartCommand>();
                if (command != null)
                {
                    // Credit is applied before the state change so the jump screen sees it once it
                    // opens.
                    race.ApplyCredit(command.Credit, command.CreditFactor);
                    GoToNextState();
                }
            }
            else
            {
                GoToStartMenu();
            }
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            JumpRaceState race = State.GetState<JumpRaceState>();
            // Race types other than qualifying and the two tournament types queue nothing, so the
            // dialog opens with whatever is already queued.
            switch (race.GetRaceType())
            {
                case RaceType.QUALIFYING:
                    State.GetState<CommandDialog>().AddCommand(new RaceStartCommand(null, race.TrackId, (int)race.GetWeather()));
                    break;
                case RaceType.TOURNAMENT:
                case RaceType.PRIVATETOURNAMENT:
                    // Public and private tournaments share the same start command and differ only
                    // in this flag.
                    bool isPrivate = race.GetRaceType() == RaceType.PRIVATETOURNAMENT;
                    State.GetState<CommandDialog>().AddCommand(new RaceStartCommand(null, race.GetTournamentId(), isPrivate));
                    break;
            }
            // The dialog is opened only after the command is queued; its closing comes back
            // through OnChildClosed.
            AddChild<CommandDialog>();
        }

        /// <summary>
        /// Virtual so subclasses can route a successful start elsewhere.
        /// </summary>
        protected virtual void GoToNextState()
        {
            ChangeState(State.GetState<SkiJumpScreen>());
        }

        protected virtual void GoToStartMenu()
        {
            ChangeState(State.GetState<RaceStartMenuState>());
        }
    }

    /// <summary>
    /// Pause overlay with a menu and a resume countdown. Paused is true while the countdown is
    /// running, not while the menu is shown.
    /// </summary>
    public class RacePausedState : State
    {
        public Button ButtonMenu;

        public Button ButtonRestart;

        public Button ButtonResume;

        public Canvas CanvasMenu;

        public Canvas CanvasResume;

        public Label LabelResumeCountdown;

        /// <summary>
        /// The countdown code below writes the literal 3 instead of this constant, so changing it
        /// alone has no effect.
        /// </summary>
        private const int ResumeCountdownSeconds = 3;

        protected bool Paused;

        /// <summary>
        /// Leaving the state cancels any pending countdown and unpauses the game, so closing by any
        /// path resumes play.
        /// </summary>
        public override void OnDisable2()
        {
            base.OnDisable2();
            Scheduler.CancelAll();
            State.GetState<JumpRaceState>().SetGamePaused(false);
        }

        public override void OnEnable2()
        {
            // The flag is cleared before base enabling so a previous visit's countdown state does
            // not carry over.
            Paused = false;
            base.OnEnable2();
            State.GetState<JumpRaceState>().SetGamePaused(true);
            ApplyLayout(GuiReader.Read("StateGameRacePaused"));
            CanvasResume.Visible = false;
            ButtonResume.OnClick = OnResumeClicked;
            ButtonRestart.OnClick = OnRestartClicked;
            ButtonMenu.OnClick = delegate(Button button)
            {
                State.GetState<MenuState>().Open();
            };
        }

        /// <summary>
        /// Back toggles between the menu and the countdown: pressing it during the countdown
        /// cancels it and shows the menu again.
        /// </summary>
        public override void OnBackRequested(ref bool handled)
        {
            handled = true;
            SetPaused(!Paused);
        }

        protected void Pause()
        {
            SetPaused(true);
        }

        /// <summary>
        /// Passing true starts the resume sequence: Resume is scheduled after 3 seconds (0 during a
        /// replay), closing this state, while ShowCountdown updates the label. Passing false
        /// cancels all scheduled calls and shows the menu.
        /// </summary>
        protected void SetPaused(bool paused)
        {
            if (paused)
            {
                Scheduler.Schedule(Resume, State.GetState<JumpRaceState>().IsReplaying() ? 0 : 3);
                Scheduler.Schedule(ShowCountdown, 0.0, 1.0, 3);
                CanvasMenu.Visible = false;
            }
            else
            {
                Scheduler.CancelAll();
                CanvasResume.Visible = false;
                CanvasMenu.Visible = true;
            }
            // Stored last so OnBackRequested sees the mode that was just entered.
            Paused = paused;
        }

        /// <summary>
        /// Only a parent that is a State can switch to the start menu; otherwise the click does
        /// nothing.
        /// </summary>
        private void Restart()
        {
            if (this.GetParent() is State)
            {
                ((State)this.GetParent()).ChangeState<RaceStartMenuState>();
            }
        }

        /// <summary>
        /// Closing the state runs OnDisable2, which unpauses the game.
        /// </summary>
        private void Resume()
        {
            Close();
        }

        /// <summary>
        /// The label shows the seconds left: a tick of 0 shows 3 and a tick of 2 shows 1. The
        /// resume canvas becomes visible at the first tick.
        /// </summary>
        private void ShowCountdown(int tick)
        {
            LabelResumeCountdown.SetText((3 - tick).ToString());
            CanvasResume.Visible = true;
        }

        /// <summary>
        /// The resume button does not unpause right away; it starts the countdown.
        /// </summary>
        private void OnResumeClicked(Button button)
        {
            Pause();
        }

        private void OnRestartClicked(Button button)
        {
            Restart();
        }
    }

    /// <summary>
    /// Popup for loading another player's replay by nickname. SearchReplay queues a ghost load, and
    /// OnChildClosed parses the result and hands it to ReplayPlaybackState.
    /// </summary>
    public class ReplaySearchState : State
    {
        public Button ButtonReplay;

        public Canvas Canvas;

        public TextInput TextInputNickname;

        public override void OnChildClosed(ControlNode child)
        {
            base.OnChildClosed(child);
            CommandDialog dialog = child as CommandDialog;
            if (dialog != null && !dialog.HasFailed())
            {
                GhostLoadCommand command = dialog.GetCommand<GhostLoadCommand>();
                if (command != null)
                {
                    JumpResult replay;
                    // Data that fails to parse, or that the server returns empty, shows a "no
                    // replay found" message instead of starting playback.
                    if (JumpResult.TryLoad(command.GhostData, out replay))
                    {
                        ReplayPlaybackState playback = State.GetState<ReplayPlaybackState>();
                        // ReplayData must be set before the playback state is enabled, because its
                        // OnEnable2 reads it at once.
                        playback.ReplayData = replay;
                        GoToReplayPlayback();
                    }
                    else
                    {
                        AddChild<MessageDialog>();
                        State.GetState<MessageDialog>().Text.SetText(Localizer.Get("StateGameRaceSearchReplay.NoReplayFound"));
                    }
                }
            }
        }

        /// <summary>
        /// The typed nickname is saved to the user config so the next visit starts with it filled
        /// in; a config of another type is skipped.
        /// </summary>
        public override void OnDisable2()
        {
            XmlGameUserConfig config = State.GetState<UserConfigState>().GetConfig() as XmlGameUserConfig;
            if (config != null)
            {
                config.GhostParam = TextInputNickname.GetText();
            }
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            ApplyLayout(GuiReader.Read("StateGameRaceSearchReplay"));
            ButtonReplay.OnClick = OnReplayClicked;
            // The button starts disabled; Update enables it each frame once the nickname is
            // non-empty.
            ButtonReplay.SetEnabled(false);
            XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
            TextInputNickname.SetText(config.GhostParam);
        }

        public override void Update()
        {
            base.Update();
            // A click outside the popup closes it, unless a message dialog is showing so the popup
            // stays behind it.
            if (Input.GetMouseButtonUp(0))
            {
                Vector2 position = (Vector2)Input.mousePosition;
                // Unity's mouse position counts y from the bottom of the screen, while the GUI
                // rects count from the top, so y is flipped first: on a 1080 pixel screen, y =
                // 1000 becomes 80.
                position.y = Screen.height - position.y;
                if (!Canvas.GetRect().Contains(position) && !State.GetState<MessageDialog>().IsVisible())
                {
                    Close();
                }
            }
            if (Input.GetKeyDown(KeyCode.Escape) && !State.GetState<MessageDialog>().IsVisible())
            {
                Close();
            }
            RefreshReplayButton();
        }

        public virtual void RefreshReplayButton()
        {
            ButtonReplay.SetEnabled(!string.IsNullOrEmpty(TextInputNickname.GetText()));
        }

        protected virtual void GoToReplayPlayback()
        {
            ((State)this.GetParent()).ChangeState(State.GetState<ReplayPlaybackState>());
        }

        /// <summary>
        /// A tournament ID of -1 means no tournament, so the ghost is searched by track and
        /// weather; otherwise it is searched within the tournament.
        /// </summary>
        private void SearchReplay()
        {
            // Guards the empty case even though the button is disabled then.
            if (string.IsNullOrEmpty(TextInputNickname.GetText()))
            {
                return;
            }
            XmlUserConfig config = State.GetState<UserConfigState>().GetConfig();
            int trackIndex = State.GetState<AccountState>().GetTrackIndex(config.TrackName);
            int weather = config.Weather;
            int tournamentId = State.GetState<JumpRaceState>().GetTournamentId();
            if (tournamentId == -1)
            {
                State.GetState<CommandDialog>().AddCommand(new GhostLoadCommand(null, GhostLoadCommand.GhostModes.NAME, TextInputNickname.GetText(), trackIndex, weather));
            }
            else
            {
                State.GetState<CommandDialog>().AddCommand(new GhostLoadCommand(null, GhostLoadCommand.GhostModes.NAME, TextInputNickname.GetText(), tournamentId, false));
            }
            AddChild<CommandDialog>();
        }

        private void OnReplayClicked(Button button)
        {
            SearchReplay();
        }
    }

    /// <summary>
    /// Submits a finished jump and fetches new rankings and start data, then always moves to the
    /// jump end screen with whatever results came back.
    /// </summary>
    public class RaceSetupState : State
    {
        public override void OnChildClosed(ControlNode child)
        {
            base.OnChildClosed(child);
            CommandDialog dialog = child as CommandDialog;
            // A failed dialog skips every result below, so JumpEndState keeps its previous values.
            if (dialog != null && !dialog.HasFailed())
            {
                JumpRaceState race = State.GetState<JumpRaceState>();
                RaceResultState results = State.GetState<RaceResultState>();
                JumpEndState end = State.GetState<JumpEndState>();
                RaceSetupCommand rankingCommand = dialog.GetCommand<RaceSetupCommand>();
                if (rankingCommand != null)
                {
                    results.NationalEntries = rankingCommand.NationalEntries;
                    results.InternationalEntries = rankingCommand.InternationalEntries;
                    // The end screen shows the international rankings, not the national ones.
                    end.Rankings = rankingCommand.InternationalEntries;
                }
                RaceStartCommand startCommand = dialog.GetCommand<RaceStartCommand>();
                if (startCommand != null)
                {
                    race.ApplyCredit(startCommand.Credit, startCommand.CreditFactor);
                }
                RaceDataCommand dataCommand = dialog.GetCommand<RaceDataCommand>();
                if (dataCommand != null)
                {
                    end.Rank = dataCommand.Rank;
                    end.TotalCredit = dataCommand.TotalCredit;
                    end.Points = dataCommand.Points;
                    end.Bonus = dataCommand.Bonus;
                    end.Record = dataCommand.Record;
                    end.Qualified = dataCommand.Qualified;
                    // With race data the transition happens here; without it the change below runs
                    // instead, so every path ends on JumpEndState.
                    ChangeState(State.GetState<JumpEndState>());
                    return;
                }
            }
            ChangeState(State.GetState<JumpEndState>());
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            JumpRaceState race = State.GetState<JumpRaceState>();
            RaceDataCommand.Request request = default(RaceDataCommand.Request);
            JumpResult result = race.GetActiveJumper().GetCurrentRound();
            // Zero credit is only logged; the request is still sent.
            if (result.Credit == 0)
            {
                DebugLog.Log("Credit in race data is 0");
            }
            bool isTournament = race.GetRaceType() == RaceType.TOURNAMENT || race.GetRaceType() == RaceType.PRIVATETOURNAMENT;
            request.Credit = result.Credit;
            request.ReplayData = result.Serialize();
            // Tournaments are scored by final score, other races by distance.
            request.Score = (isTournament ? result.FinalScore : result.FinaleDistance);
            // 720000 ms is 12 minutes, allowing for a slow upload of the replay data.
            request.TimeoutMilliseconds = 720000;
            // The data command is queued before the setup and start commands, so the jump is
            // submitted before new rankings are requested.
            State.GetState<CommandDialog>().AddCommand(new RaceDataCommand(null, request));
            switch (race.GetRaceType())
            {
                case RaceType.QUALIFYING:
                    // The 9 is passed unchanged to both the qualifying and the tournament setup
                    // commands.
                    State.GetState<CommandDialog>().AddCommand(new RaceSetupCommand(null, race.TrackId, (int)race.GetWeather(), 9));
                    State.GetState<CommandDialog>().AddCommand(new RaceStartCommand(null, race.TrackId, (int)race.GetWeather()));
                    break;
                case RaceType.TOURNAMENT:
                case RaceType.PRIVATETOURNAMENT:
                    bool isPrivate = race.GetRaceType() == RaceType.PRIVATETOURNAMENT;
                    State.GetState<CommandDialog>().AddCommand(new RaceSetupCommand(null, race.GetTournamentId(), 9));
                    State.GetState<CommandDialog>().AddCommand(new RaceStartCommand(null, race.GetTournamentId(), isPrivate));
                    break;
            }
            AddChild<CommandDialog>();
            // Credit is cleared after the dialog is opened, since the request already holds the
            // amount; the start command's result applies fresh credit when the dialog closes.
            race.ApplyCredit(0, 0f);
        }
    }

    /// <summary>
    /// Screen shown before each jump. It prepares the session and jumper, and either waits for
    /// Start or starts at once when SkipToRace or IsRetry was set by the caller.
    /// </summary>
    public class RaceStartMenuState : State
    {
        public Button ButtonMenu;

        public Button ButtonStart;

        /// <summary>
        /// IsRetry and SkipToRace are one-shot flags: callers set them before entering, and
        /// OnDisable2 clears them.
        /// </summary>
        public bool IsRetry;

        public RadioButton RadioButtonCheatJump;

        public RadioButton RadioButtonCheatWind;

        public bool SkipToRace;

        public override void OnDisable2()
        {
            base.OnDisable2();
            IsRetry = (SkipToRace = false);
        }

        public override void OnBackRequested(ref bool handled)
        {
            handled = true;
            GoToMenu();
        }

        protected override void OnLateEnable()
        {
            bool isTournament;
            XmlGameUserConfig config;
            JumpRaceState race;
            base.OnLateEnable();
            race = State.GetState<JumpRaceState>();
            race.SetAdVisible("AdTop", false);
            race.SetAdVisible("AdBottom", true);
            race.SetAdVisible("AdResult", false);
            ApplyLayout(GuiReader.Read("StateGameRaceStartMenu"));
            ButtonMenu.OnClick = delegate(Button button)
            {
                GoToMenu();
            };
            ButtonStart.OnClick = delegate(Button button)
            {
                StartRace();
            };
            // The cheat toggles are shown only when cheats are enabled.
            RadioButtonCheatJump.Visible = (RadioButtonCheatWind.Visible = DebugLog.CheatsEnabled);
            RadioButtonCheatJump.SetText("Cheat Jump");
            RadioButtonCheatWind.SetText("Cheat Wind");
            RadioButtonCheatJump.OnChanged = delegate(RadioButton radio)
            {
                race.GetActiveJumper().WindEnabled = radio.IsChecked();
            };
            RadioButtonCheatWind.OnChanged = delegate(RadioButton radio)
            {
                race.GetActiveJumper().CameraLocked = radio.IsChecked();
            };
            isTournament = race.GetRaceType() == RaceType.TOURNAMENT;
            // A retry in a public tournament keeps the existing session so earlier rounds are not
            // lost; every other case starts a new one.
            if (!IsRetry || !isTournament)
            {
                race.InitSession();
            }
            race.PrepareJumper(false);
            race.GetActiveJumper().Start();
            config = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
            // Beginner controls are copied from the user config on each entry so changes in
            // settings take effect on the next jump.
            State.GetState<JumpRaceState>().GetActiveJumper().BeginnerControls = config.BeginnerControls;
            if (config.FirstTimePlaying)
            {
                AddChild<TutorialStartState>();
            }
            // This runs after the tutorial child is added, so a first-time player on a retry gets
            // both.
            if (SkipToRace || IsRetry)
            {
                StartRace();
            }
        }

        /// <summary>
        /// Virtual so subclasses can delay or wrap transitions; here it runs the action at once.
        /// </summary>
        protected virtual void InvokeAction(Action action)
        {
            action();
        }

        /// <summary>
        /// Clears all five tutorial steps so TutorialEndState finds them incomplete, then opens the
        /// first step again.
        /// </summary>
        public void ResetTutorialProgress()
        {
            State.GetState<TutorialStartState>().StepCompleted = false;
            State.GetState<TutorialWindState>().StepCompleted = false;
            State.GetState<TutorialJumpingState>().StepCompleted = false;
            State.GetState<TutorialFlyingState>().StepCompleted = false;
            State.GetState<TutorialLandingState>().StepCompleted = false;
            AddChild<TutorialStartState>();
        }

        private void GoToMenu()
        {
            ((ControlNode)this).Hide();
            InvokeAction(State.GetState<MenuState>().Open);
        }

        private void StartRace()
        {
            JumpRaceState race = State.GetState<JumpRaceState>();
            bool isTournament = race.GetRaceType() == RaceType.TOURNAMENT;
            // Training and offline races skip the server start; a public tournament retry also
            // skips it because the session was kept.
            bool needsLoading = race.GetRaceType() != RaceType.TRAINING && !race.IsOffline();
            if (isTournament && IsRetry)
            {
                needsLoading = false;
            }
            if (needsLoading)
            {
                InvokeAction(ChangeState<RaceLoadingState>);
            }
            else
            {
                InvokeAction(ChangeState<SkiJumpScreen>);
            }
        }
    }

    /// <summary>
    /// Loads ReplayData into the race session, switches to the replay camera, and opens the jump
    /// screen to play it back.
    /// </summary>
    public class ReplayPlaybackState : State
    {
        /// <summary>
        /// Set by the caller to resume a tournament replay where it was; OnDisable2 clears it after
        /// each visit.
        /// </summary>
        public bool KeepReplayPosition;

        public JumpResult ReplayData;

        public override void OnDisable2()
        {
            base.OnDisable2();
            KeepReplayPosition = false;
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            JumpRaceState race = State.GetState<JumpRaceState>();
            bool isTournament = race.GetRaceType() == RaceType.TOURNAMENT;
            if (!isTournament || !KeepReplayPosition)
            {
                // Setting the jump count to 0 restarts the replay from its first jump.
                ReplayData.JumpCount = 0;
            }
            race.SetSession(ReplayData);
            race.PrepareJumper(true);
            race.GetActiveJumper().Start();
            // Without a replay camera the normal camera is left active and the replay still plays.
            if (race.GetReplayCamera())
            {
                race.GetCameraController().SetActive(false);
                race.GetReplayCamera().Enabled = true;
            }
            else
            {
                DebugLog.Log("could not find replaycam controller");
            }
            ChangeState<SkiJumpScreen>();
        }
    }

    /// <summary>
    /// Base for tutorial steps: it caches the session and jumper physics on entry and unpauses the
    /// game on exit.
    /// </summary>
    public abstract class TutorialStepState : State
    {
        /// <summary>
        /// Subclasses write the literal 5f, so this constant is not read by the shown code.
        /// </summary>
        protected const float TimeoutSeconds = 5f;

        /// <summary>
        /// Shared per-step progress, read by TutorialEndState and cleared by
        /// RaceStartMenuState.ResetTutorialProgress.
        /// </summary>
        public bool StepCompleted;

        protected SkiJumpPhysics FlightData;

        protected JumpRaceState RaceSession;

        protected float StartTime;

        /// <summary>
        /// Scheduled calls are cancelled and the game unpaused so a step left mid-pause does not
        /// freeze the race.
        /// </summary>
        public override void OnDisable2()
        {
            Scheduler.CancelAll();
            if (RaceSession != null)
            {
                RaceSession.SetGamePaused(false);
            }
            FlightData = null;
            base.OnDisable2();
        }

        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            RaceSession = State.GetState<JumpRaceState>();
            // The cast assumes the active jumper is a SkiJumpPhysics; any other type throws here.
            FlightData = (SkiJumpPhysics)RaceSession.GetActiveJumper();
            StartTime = DebugLog.GetTime();
        }

        /// <summary>
        /// Switching to the start menu before ending the mode hands control back to normal race
        /// setup.
        /// </summary>
        protected void ExitTutorial()
        {
            State.GetState<SkiJumpScreen>().ChangeState<RaceStartMenuState>();
            RaceSession.ConfigureMode(false);
        }

        protected void RetryTutorial()
        {
            State.GetState<SkiJumpScreen>().ChangeState<RaceStartMenuState>();
            State.GetState<RaceStartMenuState>().ResetTutorialProgress();
        }
    }

    /// <summary>
    /// Last tutorial screen: it names the first step not completed, or reports success and lets the
    /// player leave the tutorial.
    /// </summary>
    public class TutorialEndState : TutorialStepState
    {
        public Button ButtonOk;

        public Text Text;

        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            ApplyLayout(GuiReader.Read("StateGameRaceTutorialEnd"));
            // By default OK restarts the tutorial; only full success below swaps it to finish.
            ButtonOk.OnClick = OnRetryClicked;
            // Steps are checked in the order jumping, flying, landing, wind, and the first
            // incomplete one picks the message suffix, e.g. the Text key plus ".Flying".
            if (!State.GetState<TutorialJumpingState>().StepCompleted)
            {
                Text.SetText(Localizer.Get(Text.GetKey() + ".Jumping"));
                return;
            }
            if (!State.GetState<TutorialFlyingState>().StepCompleted)
            {
                Text.SetText(Localizer.Get(Text.GetKey() + ".Flying"));
                return;
            }
            if (!State.GetState<TutorialLandingState>().StepCompleted)
            {
                Text.SetText(Localizer.Get(Text.GetKey() + ".Landing"));
                return;
            }
            if (!State.GetState<TutorialWindState>().StepCompleted)
            {
                Text.SetText(Localizer.Get(Text.GetKey() + ".Wind"));
                return;
            }
            Text.SetText(Localizer.Get(Text.GetKey() + ".Success"));
            ButtonOk.OnClick = OnFinishClicked;
        }

        private void OnRetryClicked(Button button)
        {
            RetryTutorial();
        }

        private void OnFinishClicked(Button button)
        {
            ExitTutorial();
        }
    }

    /// <summary>
    /// Flying step: it shows a hint overlay, tracks the jumper's offset on a vertical marker, and
    /// moves to the landing step once the jump is near landing.
    /// </summary>
    public class TutorialFlyingState : TutorialStepState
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

        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            ApplyLayout(GuiReader.Read("StateGameRaceTutorial"));
            CanvasFlying.Visible = true;
            CanvasWind.Visible = (CanvasJumping.Visible = (CanvasLanding.Visible = false));
            ImageFlyMarker.Visible = (ImageFlyBack.Visible = true);
            // The hint shows and the game pauses only on the first visit; StepCompleted is then
            // set to true up front and cleared in Update if the player strays too far.
            Canvas.Visible = !StepCompleted;
            ButtonRestart.Visible = false;
            ButtonRestart.OnClick = OnRestartClicked;
            ButtonCancel.OnClick = OnCancelClicked;
            RaceSession.SetGamePaused(!StepCompleted);
            StepCompleted = true;
        }

        public override void Update()
        {
            base.Update();
            float elapsed = DebugLog.GetTime() - StartTime;
            // The hint is dismissed by a click while paused, or after 5 seconds since entry in any
            // case.
            if ((RaceSession.IsGamePaused() && Input.GetMouseButtonUp(0)) || elapsed > 5f)
            {
                Canvas.Visible = false;
                RaceSession.SetGamePaused(false);
            }
            if (FlightData != null)
            {
                // The marker is centred on the back image and moved by half its height per unit of
                // offset: with y 100, height 200 and offset 0.5 it sits at 100 + 100 + 50 = 250.
                ImageFlyMarker.SetY(ImageFlyBack.GetRect().y + ImageFlyBack.GetRect().height / 2f + ImageFlyBack.GetRect().height / 2f * FlightData.GetRunOffset());
                // An offset beyond 0.7 either way fails the step, and it stays failed for the rest
                // of the flight.
                if (Mathf.Abs(FlightData.GetRunOffset()) > 0.7f)
                {
                    StepCompleted = false;
                }
                // Below 4 the flight hands over to the landing step.
                if (FlightData.GetJumpLanded() < 4f)
                {
                    ChangeState<TutorialLandingState>();
                }
            }
        }

        private void OnRestartClicked(Button button)
        {
            RetryTutorial();
        }

        private void OnCancelClicked(Button button)
        {
            ExitTutorial();
        }
    }
}
