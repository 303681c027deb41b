/*
 * Runs the ski jumping track selection screen, replays stored jumps to check them, and holds a
 * jumper's serializable look. TrackSelectMenu keeps activator entries decoded from the user config
 * and redraws the screen for one track at a time. A mode choice moves through child states:
 * profile setup, connection check, a server command and an optional notice, each resumed in
 * OnChildClosed, and it ends in StartRace. JumpSimulationState loads a stored result and drives
 * SkiJumpPhysics with its recorded timelines until the step is FINISHED, then compares the
 * simulated score or distance with the stored value and sends the outcome. JumperAppearance reads
 * its two fields from an XmlDictionary and is serialized with protobuf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using B;
using C;
using c;
using Magic;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
namespace SkiJumping
{

	/// <summary>
	/// Each mode button opens a child state, and OnChildClosed reads the child that closed to
	/// choose the next step. The mode the player picked lives only in selectedButton while those
	/// children come and go.
	/// </summary>
	public class TrackSelectMenu : MainMenuState
	{

		public Button ButtonCode;

		public Button ButtonNextTrack;

		public Button ButtonPrevTrack;

		public Button ButtonQualification;

		public Button ButtonRanking;

		public Button ButtonTournament;

		public Button ButtonTraining;

		public Canvas CanvasTournamentClosed;

		public Canvas CanvasTournamentNotStarted;

		public Canvas CanvasTournamentRunning;

		public Image ImageLocked;

		public Image ImageTrack;

		public Label LabelActivation;

		public Label LabelQualificationTimeValue;

		public Label LabelTrackName;

		public Label LabelTrackNameLocked;

		public Text TextTournamentInfo;

		/// <summary>
		/// A notice equal to this one is not shown again, and the race starts at once instead.
		/// Because it starts empty, the first non-empty notice is always shown.
		/// </summary>
		private string lastQualificationMessage = string.Empty;

		/// <summary>
		/// Assigned only once the activation XML exists in the config. FindLatestActiveTrack and
		/// FindActivator read it, so they rely on that having happened first.
		/// </summary>
		private XmlTrackActivatorEntry[] trackActivators;

		protected string currentTrackName;

		/// <summary>
		/// Set by LockTrack and cleared by RefreshLayout. While it is true, a successful connection
		/// check opens TrackActivationMenu instead of requesting a race start.
		/// </summary>
		private bool isTrackLocked;

		/// <summary>
		/// Null when no mode choice is pending, and StartRace does nothing then.
		/// </summary>
		protected Button selectedButton;

		/// <summary>
		/// The shown track's entry with IsQualifier true. When it is null, RefreshButtons disables
		/// qualification.
		/// </summary>
		private XmlTrackActivatorEntry qualifierEntry;

		/// <summary>
		/// Set from a successful TournamentStartCommand reply; StartRace reads it and then clears
		/// it.
		/// </summary>
		private TournamentStartCommand.Tournament tournament;

		/// <summary>
		/// True only while the shown track's tournament window is open and the player has kE set on
		/// their rank. UpdateCountdown then rewrites the info text on every tick.
		/// </summary>
		private bool isCountdownRunning;

		/// <summary>
		/// The shown track's entry with IsQualifier false. Its start and end dates define the
		/// tournament window.
		/// </summary>
		protected XmlTrackActivatorEntry trackEntry;

		/// <summary>
		/// The rank stored under trackEntry.Id in ModeGameMenu.CompetitionRanks, or null when there
		/// is none.
		/// </summary>
		private CompetitionRank competitionRank;

		public TrackSelectMenu()
			: base()
		{
		}

		/// <summary>
		/// Dispatches on the type of the closed child, and most branches return, so at most one of
		/// them acts. Command dialogs carry server replies, while the other child types carry on
		/// the chain toward StartRace.
		/// </summary>
		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			// When a qualifying child closes with a mode pending, an online profile goes on to the
			// connection check. An offline profile drops the choice, so nothing starts.
			if (selectedButton != null && IsQualifyingChild(child))
			{
				if (State.GetState<C.ProfileState>().GetProfile().IsOnline)
				{
					ShowConnectionCheck();
				}
				else
				{
					selectedButton = null;
				}
				return;
			}
			// The layout is redrawn so that CheckRedeemCode runs again against the newly stored
			// code.
			if (child is RedeemCodeMenu && ((RedeemCodeMenu)child).wasCallbackPending)
			{
				RefreshLayout(currentTrackName);
			}
			CommandDialog dialog = child as CommandDialog;
			if (dialog != null)
			{
				// One dialog can carry several commands, since OnLateEnable may queue activation
				// and ranks together. Each command type is therefore checked in turn rather than
				// with else.
				TrackActivationCommand activationCommand = dialog.GetCommand<TrackActivationCommand>();
				if (activationCommand != null)
				{
					// Only a successful reply with a non-null payload replaces and saves the
					// stored activation. The entries are reloaded and the track is reselected even
					// after a failure.
					if (!activationCommand.HasFailed() && !dialog.HasFailed() && activationCommand.KR != null)
					{
						State.GetState<UserConfigState>().GetConfig().TrackActivation.Encoded = activationCommand.KR;
						State.GetState<UserConfigState>().GetConfig().TrackActivation.UpdateXml();
						State.GetState<UserConfigState>().Save();
						State.GetState<TrackActivationMenu>().LastServerTime = activationCommand.Kr;
						State.GetState<TrackActivationMenu>().ActivationDate = activationCommand.Kq;
					}
					trackActivators = State.GetState<UserConfigState>().GetConfig().TrackActivation.GetDecoded().Tracks;
					ChangeTrack(null);
				}
				CompetitionRanksCommand ranksCommand = dialog.GetCommand<CompetitionRanksCommand>();
				if (ranksCommand != null && !ranksCommand.HasFailed() && !dialog.HasFailed())
				{
					State.GetState<ModeGameMenu>().CompetitionRanks = ranksCommand.kc;
					RefreshLayout(currentTrackName);
				}
				QualificationStartCommand qualificationCommand = dialog.GetCommand<QualificationStartCommand>();
				// A new, non-empty notice is shown first, and closing that MessageDialog starts
				// the race through the branch further down. An empty or repeated notice starts the
				// race at once.
				if (!dialog.HasFailed() && qualificationCommand != null && !qualificationCommand.HasFailed())
				{
					if (!string.IsNullOrEmpty(qualificationCommand.LM) && !lastQualificationMessage.Equals(qualificationCommand.LM))
					{
						lastQualificationMessage = qualificationCommand.LM;
						base.AddChild<MessageDialog>();
						State.GetState<MessageDialog>().Text.SetText(qualificationCommand.LM);
					}
					else
					{
						StartRace();
					}
				}
				TournamentStartCommand tournamentCommand = dialog.GetCommand<TournamentStartCommand>();
				// A failed start disables the tournament button. A successful one stores the
				// tournament and writes its LO into the config before starting or showing LP.
				if (!dialog.HasFailed() && tournamentCommand != null)
				{
					if (!tournamentCommand.HasFailed() && tournamentCommand.Lm != null)
					{
						tournament = tournamentCommand.Lm;
						State.GetState<UserConfigState>().GetConfig().TournamentId = tournamentCommand.Lm.LO;
						if (!string.IsNullOrEmpty(tournamentCommand.Lm.LP))
						{
							base.AddChild<MessageDialog>();
							State.GetState<MessageDialog>().Text.SetText(tournamentCommand.Lm.LP);
						}
						else
						{
							StartRace();
						}
					}
					else
					{
						ButtonTournament.SetEnabled(false);
					}
				}
				// Any dialog failure falls back to reselecting the track, which redraws the screen
				// from whatever entries are loaded.
				if (dialog.HasFailed())
				{
					ChangeTrack(null);
				}
				return;
			}
			TrackActivationMenu activationMenu = child as TrackActivationMenu;
			if (activationMenu != null)
			{
				// Result 0 and RESULT_TRACK_INACTIVE both reload the entries and redraw the
				// screen. Only result 0 goes on to request the start for the pending mode.
				if (activationMenu.Result == 0 || activationMenu.Result == TrackActivationMenu.ActivationResult.RESULT_TRACK_INACTIVE)
				{
					trackActivators = State.GetState<UserConfigState>().GetConfig().TrackActivation.GetDecoded().Tracks;
					RefreshLayout(currentTrackName);
					if (activationMenu.Result == 0)
					{
						LoadRaceCalendar();
					}
					return;
				}
			}
			// Qualification always starts after a notice closes, while a tournament starts only
			// when its Lr is 0 and Lo is set. The new-track notice from ChangeTrack clears
			// selectedButton first, so closing it starts nothing.
			if (child is MessageDialog)
			{
				if (ReferenceEquals(selectedButton, ButtonQualification))
				{
					StartRace();
				}
				else if (ReferenceEquals(selectedButton, ButtonTournament) && tournament != null && tournament.Lr == 0 && tournament.Lo)
				{
					StartRace();
				}
				return;
			}
			// Once connected, a locked track goes to activation and an unlocked one requests the
			// qualification or tournament start.
			if (child is ConnectionCheckState && ((ConnectionCheckState)child).Connected)
			{
				if (isTrackLocked)
				{
					State.GetState<TrackActivationMenu>().TrackName = currentTrackName;
					base.AddChild<TrackActivationMenu>();
				}
				else
				{
					LoadRaceCalendar();
				}
			}
		}

		/// <summary>
		/// Shows the skier again, which OnLateEnable hid, and saves the config that this menu
		/// changed in place, such as the track name.
		/// </summary>
		public override void OnDisable2()
		{
			State.GetState<ModeGameMenu>().SetSkierVisible(true);
			State.GetState<UserConfigState>().Save();
			base.OnDisable2();
		}

		/// <summary>
		/// Acts only when no mode choice is pending. The tournament button stays disabled until new
		/// ranks arrive, and a non-default profile fetches them silently; when that dialog closes,
		/// the screen is redrawn.
		/// </summary>
		public override void OnEvent(object eventData, ref bool handled)
		{
			base.OnEvent(eventData, ref handled);
			if (eventData is C.ProfileState.ProfileChangedEvent && selectedButton == null)
			{
				ButtonTournament.SetEnabled(false);
				if (!State.GetState<C.ProfileState>().GetProfile().IsDefaultProfile)
				{
					State.GetState<CommandDialog>().AddCommand(new CompetitionRanksCommand(null));
					State.GetState<CommandDialog>().Silent = true;
					base.AddChild<CommandDialog>();
				}
			}
		}

		/// <summary>
		/// Wires the buttons, then decides whether server data is needed before drawing. A missing
		/// activation XML or missing ranks queue commands in one silent dialog, and its close
		/// handler draws the track; otherwise the track is drawn at once. The default profile sends
		/// activation anonymously and never asks for ranks.
		/// </summary>
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			ButtonNextTrack.OnClick = ButtonPrevTrack.OnClick = ChangeTrack;
			ButtonQualification.OnClick = OnModeButton;
			ButtonTournament.OnClick = OnModeButton;
			ButtonTraining.OnClick = OnModeButton;
			ButtonCode.OnClick = OnCodeButton;
			selectedButton = null;
			CanvasTournamentClosed.Visible = CanvasTournamentNotStarted.Visible = CanvasTournamentRunning.Visible = false;
			bool needsActivation = !State.GetState<UserConfigState>().GetConfig().TrackActivation.HasXml;
			bool needsRanks = State.GetState<ModeMenu>().CompetitionRanks == null;
			string editionId = State.GetState<AccountState>().Edition.Id;
			bool hasRequests = false;
			TrackActivationCommand activationCommand;
			if (needsActivation)
			{
				activationCommand = new TrackActivationCommand(null, editionId);
				if (State.GetState<C.ProfileState>().GetProfile().IsDefaultProfile)
				{
					State.GetState<CommandDialog>().AddAnonymousCommand(activationCommand);
				}
				else
				{
					State.GetState<CommandDialog>().AddCommand(activationCommand);
				}
				hasRequests = true;
			}
			if (needsRanks && !State.GetState<C.ProfileState>().GetProfile().IsDefaultProfile)
			{
				State.GetState<CommandDialog>().AddCommand(new CompetitionRanksCommand(null));
				hasRequests = true;
			}
			// While activation is still pending, trackActivators is left untouched until the
			// dialog reply loads it.
			if (!needsActivation)
			{
				trackActivators = State.GetState<UserConfigState>().GetConfig().TrackActivation.GetDecoded().Tracks;
			}
			if (hasRequests)
			{
				State.GetState<CommandDialog>().Silent = true;
				State.GetState<CommandDialog>().ProgressText = Localizer.Get("StateMenuTrackSelection.MessageRaceCalendar");
				base.AddChild<CommandDialog>();
			}
			else
			{
				ChangeTrack(null);
				State.GetState<ModeGameMenu>().SetSkierVisible(false);
			}
		}

		/// <summary>
		/// When the end date has passed, the screen is redrawn, which shows the closed state and
		/// stops the countdown. Otherwise the remaining time replaces [time] in the Running text.
		/// </summary>
		public override void UpdateCountdown()
		{
			base.UpdateCountdown();
			if (isCountdownRunning)
			{
				TimeSpan remaining = trackEntry.LocalEndDate - DateTime.Now;
				if (remaining.TotalSeconds < 0)
				{
					RefreshLayout(State.GetState<AccountState>().GetTrackName(trackEntry.TrackId));
				}
				else
				{
					string text = Localizer.Get(TextTournamentInfo.GetKey() + ".Running");
					text = text.Replace("[time]", FormatCountdown(remaining));
					TextTournamentInfo.SetText(text);
				}
			}
		}

		/// <summary>
		/// Closing any of these child types resumes a pending mode choice. The method is virtual,
		/// so subclasses can widen the set.
		/// </summary>
		protected virtual bool IsQualifyingChild(ControlNode child)
		{
			return (child is c.ProfileState) || (child is RankingMenuState) || (child is ck);
		}

		/// <summary>
		/// Training is always enabled, qualification only with a qualifier entry, and tournament
		/// only inside the window, with kE set on the rank and a matching track id. An edition
		/// whose OnlineMode is not true disables both online modes regardless.
		/// </summary>
		protected virtual void RefreshButtons()
		{
			ImageLocked.Visible = false;
			LabelTrackNameLocked.Visible = false;
			LabelTrackName.Visible = true;
			ButtonQualification.SetEnabled(!(qualifierEntry == null));
			ButtonTraining.SetEnabled(true);
			ButtonTournament.SetEnabled(false);
			if (trackEntry != null)
			{
				int trackId = State.GetState<AccountState>().GetTrackIndex(currentTrackName);
				bool isRunning = DateTime.Now > trackEntry.LocalStartDate && DateTime.Now < trackEntry.LocalEndDate;
				bool isQualified = competitionRank != null && competitionRank.kE;
				bool isSameTrack = trackId == trackEntry.TrackId;
				if ((isRunning && isQualified && isSameTrack))
				{
					ButtonTournament.SetEnabled(true);
				}
			}
			if (((XmlGameEdition)State.GetState<AccountState>().Edition).OnlineMode != true)
			{
				ButtonTournament.SetEnabled(false);
				ButtonQualification.SetEnabled(false);
			}
		}

		/// <summary>
		/// With a null button and LastActivatedTrack already set, a newly active track that differs
		/// from both the last announced track and the current one is selected and announced once.
		/// Otherwise the method walks the edition's tracks to the configured name and steps one
		/// back or forward for prev and next, or stays put for null.
		/// </summary>
		private void ChangeTrack(Button button)
		{
			XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
			List<XmlAppTrack> tracks = State.GetState<AccountState>().Edition.GetTracks();
			if (button == null && !string.IsNullOrEmpty(config.LastActivatedTrack))
			{
				string latestTrack = FindLatestActiveTrack();
				if (!string.IsNullOrEmpty(latestTrack) && !latestTrack.Equals(config.LastActivatedTrack) && !latestTrack.Equals(config.TrackName))
				{
					config.LastActivatedTrack = latestTrack;
					config.TrackName = latestTrack;
					RefreshLayout(latestTrack);
					selectedButton = null;
					AddChild<MessageDialog>();
					string message = Localizer.Get("StateMenuTrackSelection.MessageNewTrack");
					message = message.Replace("[track]", Localizer.Get(latestTrack));
					State.GetState<MessageDialog>().Text.SetText(message);
					return;
				}
			}
			for (int index = 0; index < tracks.Count; index++)
			{
				// No match before the last entry means the configured name is unknown. For
				// example, with tracks A, B, C and name X, the check at C falls back to the latest
				// active track or to A. That fallback is recorded as LastActivatedTrack so it is
				// not announced later.
				if (index == tracks.Count - 1 && config.TrackName != tracks[index].Name)
				{
					config.TrackName = FindLatestActiveTrack();
					if (string.IsNullOrEmpty(config.TrackName))
					{
						config.TrackName = tracks.First().Name;
					}
					else
					{
						config.LastActivatedTrack = config.TrackName;
					}
					RefreshLayout(config.TrackName);
					break;
				}
				if (config.TrackName == tracks[index].Name)
				{
					// The step stays inside the list because RefreshLayout disables prev on the
					// first track and next on the last.
					index = (ReferenceEquals(button, ButtonPrevTrack)) ? index - 1 : ((!ReferenceEquals(button, ButtonNextTrack)) ? index : index + 1);
					RefreshLayout(tracks[index].Name);
					break;
				}
			}
		}

		/// <summary>
		/// Training starts at once. For the other modes, a default profile first opens
		/// c.ProfileState, and closing it resumes the flow in OnChildClosed.
		/// </summary>
		private void OnModeButton(Button button)
		{
			selectedButton = button;
			if (ReferenceEquals(selectedButton, ButtonTraining))
			{
				StartRace();
				return;
			}
			if (State.GetState<C.ProfileState>().GetProfile().IsDefaultProfile)
			{
				AddChild<c.ProfileState>();
			}
			else
			{
				ShowConnectionCheck();
			}
		}

		/// <summary>
		/// Used only for the edition's code track. A valid stored code shows the mode buttons;
		/// otherwise the track is locked and only the code button is shown.
		/// </summary>
		private void CheckRedeemCode()
		{
			XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
			if (State.GetState<RedeemCodeMenu>().IsValidCode(config.BrireRoCode))
			{
				ButtonTraining.Visible = ButtonQualification.Visible = ButtonTournament.Visible = true;
				ButtonCode.Visible = false;
				RefreshButtons();
			}
			else
			{
				LockTrack();
				LabelActivation.SetText(string.Empty);
				ButtonTraining.Visible = (ButtonQualification.Visible = (ButtonTournament.Visible = false));
				ButtonCode.Visible = true;
			}
		}

		private void ShowConnectionCheck()
		{
			base.AddChild<ConnectionCheckState>();
		}

		/// <summary>
		/// Formats with the "g" pattern (short date plus short time) in a culture built from the
		/// edition culture and the user's language.
		/// </summary>
		private string FormatDate(DateTime date)
		{
			string language = State.GetState<UserConfigState>().GetConfig().Language;
			string cultureName = State.GetState<AccountState>().Edition.Culture;
			return date.ToString("g", CultureHelper.GetCulture(cultureName, language));
		}

		/// <summary>
		/// Queues the start command for the pending mode. Training never comes here, and any other
		/// selection does nothing.
		/// </summary>
		private void LoadRaceCalendar()
		{
			if (ReferenceEquals(selectedButton, ButtonQualification))
			{
				State.GetState<CommandDialog>().AddCommand(new QualificationStartCommand(null));
				AddChild<CommandDialog>();
			}
			else if (ReferenceEquals(selectedButton, ButtonTournament))
			{
				State.GetState<CommandDialog>().AddCommand(new TournamentStartCommand(null));
				AddChild<CommandDialog>();
			}
		}

		/// <summary>
		/// Considers only entries whose track belongs to this edition and that are enabled or
		/// already past their start, and picks the latest start. Because the scan runs backwards
		/// and only a strictly later date replaces the pick, ties keep the higher index. Returns an
		/// empty string when nothing qualifies.
		/// </summary>
		private string FindLatestActiveTrack()
		{
			int latestIndex = -1;
			for (int index = trackActivators.Length - 1; index >= 0; index--)
			{
				XmlTrackActivatorEntry entry = trackActivators[index];
				if (!IsTrackAvailable(entry.TrackId))
				{
					continue;
				}
				if (entry.IsEnabled || DateTime.Now > entry.LocalStartDate)
				{
					if (latestIndex < 0)
					{
						latestIndex = index;
					}
					else if (entry.LocalStartDate > trackActivators[latestIndex].LocalStartDate)
					{
						latestIndex = index;
					}
				}
			}
			if (latestIndex >= 0)
			{
				return State.GetState<AccountState>().GetTrackName(trackActivators[latestIndex].TrackId);
			}
			return string.Empty;
		}

		/// <summary>
		/// An unknown track name gives trackId -1, which normally matches no entry and yields null.
		/// </summary>
		private XmlTrackActivatorEntry FindActivator(int trackId, bool isQualifier)
		{
			return trackActivators.FirstOrDefault(delegate(XmlTrackActivatorEntry entry)
			{
				return entry.TrackId == trackId && entry.IsQualifier == isQualifier;
			});
		}

		/// <summary>
		/// Writes the race type into the config and enters race mode. A tournament also takes its
		/// weather and track from the tournament reply and clears it, so it cannot be reused.
		/// </summary>
		private void StartRace()
		{
			if (ReferenceEquals(selectedButton, null))
			{
				return;
			}
			XmlUserConfig config = State.GetState<UserConfigState>().GetConfig();
			// The default for training and qualification; the tournament branch overwrites it.
			config.Weather = 3;
			if (ReferenceEquals(selectedButton, ButtonTraining))
			{
				config.RaceType = (int)RaceType.TRAINING;
			}
			else if (ReferenceEquals(selectedButton, ButtonQualification))
			{
				config.RaceType = (int)RaceType.QUALIFYING;
			}
			else if (ReferenceEquals(selectedButton, ButtonTournament))
			{
				config.RaceType = (int)RaceType.TOURNAMENT;
				config.Weather = tournament.Ls;
				config.TrackName = State.GetState<AccountState>().GetTrackName(tournament.LS);
				tournament = null;
			}
			State.GetState<ModeMenu>().EnterRaceMode();
		}

		private bool IsTrackAvailable(int trackId)
		{
			return State.GetState<AccountState>().Edition.GetTracks().Any(delegate(XmlAppTrack track)
			{
				return track.Id == trackId;
			});
		}

		/// <summary>
		/// If the qualifier has already started, buttons are refreshed instead of drawn as locked,
		/// though isTrackLocked stays true. Otherwise the qualifier start date is shown and all
		/// modes are disabled.
		/// </summary>
		private void LockTrack()
		{
			isTrackLocked = true;
			if (qualifierEntry != null)
			{
				DateTime startDate = qualifierEntry.LocalStartDate;
				if (DateTime.Now > startDate)
				{
					RefreshButtons();
					return;
				}
				LabelActivation.SetText(FormatDate(startDate));
			}
			ImageLocked.Visible = true;
			ButtonTournament.SetEnabled(false);
			ButtonQualification.SetEnabled(false);
			ButtonTraining.SetEnabled(false);
			LabelTrackNameLocked.Visible = true;
			LabelTrackName.Visible = false;
		}

		/// <summary>
		/// Truncates to whole seconds, and hours are not capped. For example, 3725 s gives 62
		/// minutes, hence 1 hour and 2 minutes with 5 seconds left, so "1:02:05"; 90000 s gives
		/// "25:00:00".
		/// </summary>
		private string FormatCountdown(TimeSpan remaining)
		{
			int seconds = (int)remaining.TotalSeconds;
			int minutes = seconds / 60;
			int hours = minutes / 60;
			minutes -= hours * 60;
			seconds -= (hours * 3600 + minutes * 60);
			return hours + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
		}

		/// <summary>
		/// Redraws everything for one track and stores it in the config. The button state is set
		/// before the tournament panel because the info text reads ImageLocked.Visible.
		/// </summary>
		private void RefreshLayout(string trackName)
		{
			State.GetState<UserConfigState>().GetConfig().TrackName = trackName;
			currentTrackName = trackName;
			isTrackLocked = false;
			isCountdownRunning = false;
			List<XmlAppTrack> tracks = State.GetState<AccountState>().Edition.GetTracks();
			ButtonNextTrack.SetEnabled(false);
			ButtonPrevTrack.SetEnabled(false);
			int trackId = -1;
			// An unknown name leaves both arrow buttons disabled and trackId at -1.
			for (int index = 0; index < tracks.Count; index++)
			{
				if (trackName == tracks[index].Name)
				{
					trackId = tracks[index].Id;
					ButtonPrevTrack.SetEnabled(index - 1 >= 0);
					ButtonNextTrack.SetEnabled(index + 1 < tracks.Count);
					break;
				}
			}
			qualifierEntry = FindActivator(trackId, true);
			trackEntry = FindActivator(trackId, false);
			competitionRank = null;
			bool isQualified = false;
			if (!(trackEntry == null || State.GetState<ModeGameMenu>().CompetitionRanks == null))
			{
				State.GetState<ModeGameMenu>().CompetitionRanks.TryGetValue(trackEntry.Id, out competitionRank);
				if (competitionRank != null)
				{
					isQualified = competitionRank.kE;
				}
			}
			string displayName = Localizer.Get(trackName);
			LabelTrackName.SetText(displayName);
			LabelTrackNameLocked.SetText(displayName);
			LabelActivation.SetText(string.Empty);
			LabelQualificationTimeValue.SetText("-- m");
			ImageTrack.SetTexture(Race.Base.AssetLoader.Load("Gui/Textures/Map" + trackName + ".jpg") as UnityEngine.Texture2D);
			XmlGameEdition edition = (XmlGameEdition)State.GetState<AccountState>().Edition;
			if (!string.IsNullOrEmpty(edition.CodeTrack) && currentTrackName.Equals(edition.CodeTrack))
			{
				CheckRedeemCode();
			}
			else
			{
				ButtonCode.Visible = false;
				ButtonTraining.Visible = (ButtonQualification.Visible = (ButtonTournament.Visible = true));
				// The track is shown unlocked when DebugLog.FE is set or either entry is enabled.
				if ((DebugLog.FE || (qualifierEntry != null && qualifierEntry.IsEnabled) || (trackEntry != null && trackEntry.IsEnabled)))
				{
					RefreshButtons();
				}
				else
				{
					LockTrack();
				}
			}
			if (trackEntry != null)
			{
				int threshold = trackEntry.QualificationThreshold;
				// Integer division drops the fraction, so 125500 is shown as "125 m".
				threshold /= 1000;
				LabelQualificationTimeValue.SetText(string.Empty + threshold + " m");
				DateTime startDate = trackEntry.LocalStartDate;
				DateTime endDate = trackEntry.LocalEndDate;
				// The current time falls in exactly one of the three ranges, so exactly one canvas
				// is visible.
				CanvasTournamentNotStarted.Visible = DateTime.Now < startDate;
				CanvasTournamentRunning.Visible = DateTime.Now >= startDate && DateTime.Now < endDate;
				CanvasTournamentClosed.Visible = DateTime.Now >= endDate;
				Canvas activeCanvas = CanvasTournamentNotStarted;
				if (CanvasTournamentNotStarted.Visible)
				{
					if (ImageLocked.Visible)
					{
						TextTournamentInfo.SetText(string.Empty);
					}
					else if (isQualified)
					{
						TextTournamentInfo.SetText(Localizer.Get(TextTournamentInfo.GetKey() + ".Qualified"));
					}
					else
					{
						TextTournamentInfo.SetText(Localizer.Get(TextTournamentInfo.GetKey() + ".NotQualified"));
					}
				}
				else if (CanvasTournamentRunning.Visible)
				{
					activeCanvas = CanvasTournamentRunning;
					string info = string.Empty;
					if (!isQualified)
					{
						info = Localizer.Get(TextTournamentInfo.GetKey() + ".NotQualified");
					}
					else
					{
						isCountdownRunning = true;
					}
					TextTournamentInfo.SetText(info);
				}
				else if (CanvasTournamentClosed.Visible)
				{
					activeCanvas = CanvasTournamentClosed;
					TextTournamentInfo.SetText(Localizer.Get(TextTournamentInfo.GetKey() + ".Over"));
				}
				// Labels are looked up by id on the active canvas, and a canvas without a given
				// label is skipped.
				Label startLabel = activeCanvas.GetControlById<Label>("LabelTournamentStartValue");
				if ((!ReferenceEquals(startLabel, null)))
				{
					startLabel.SetText(FormatDate(startDate));
				}
				Label endLabel = activeCanvas.GetControlById<Label>("LabelTournamentEndValue");
				if ((!ReferenceEquals(endLabel, null)))
				{
					endLabel.SetText(FormatDate(endDate));
				}
				Label timeLabel = activeCanvas.GetControlById<Label>("LabelTimeValue");
				if (!ReferenceEquals(timeLabel, null))
				{
					// Shown only when both values are positive. For example, kf 123456 gives
					// "123.46", and kF fills [rank].
					if ((ReferenceEquals(competitionRank, null) == false && (competitionRank.kf > 0) && (competitionRank.kF > 0)))
					{
						string pointsText = string.Format("{0:0.00}", competitionRank.kf / 1000f);
						string timeText = Localizer.Get("StateMenuTrackSelection.LabelTimeValue");
						timeText = timeText.Replace("[points]", pointsText);
						timeText = timeText.Replace("[rank]", string.Empty + competitionRank.kF);
						timeLabel.SetText(timeText);
					}
					else
					{
						timeLabel.SetText("--");
					}
				}
			}
			else
			{
				CanvasTournamentClosed.Visible = CanvasTournamentRunning.Visible = CanvasTournamentNotStarted.Visible = false;
			}
			// A default profile gets an empty [nick] and [id]. Otherwise the id comes from
			// trackEntry while the tournament runs, and from the qualifier entry in other cases.
			string rankingUrl = Localizer.Get("EditionRankingUrl", string.Empty);
			if (string.IsNullOrEmpty(rankingUrl))
			{
				ButtonRanking.SetEnabled(false);
			}
			else
			{
				string nickname = string.Empty;
				string rankingId = string.Empty;
				if (!State.GetState<C.ProfileState>().GetProfile().IsDefaultProfile)
				{
					nickname = State.GetState<C.ProfileState>().GetProfile().Player.Nickname;
					if ((CanvasTournamentRunning.Visible && trackEntry != null))
					{
						rankingId = trackEntry.Id.ToString();
					}
					else if (qualifierEntry != null)
					{
						rankingId = qualifierEntry.Id.ToString();
					}
				}
				rankingUrl = rankingUrl.Replace("[nick]", nickname);
				rankingUrl = rankingUrl.Replace("[id]", rankingId);
				ButtonRanking.SetEnabled(true);
				// The handler captures the URL built during this redraw, and every redraw replaces
				// it.
				ButtonRanking.OnClick = (Button button) => { UnityEngine.Application.OpenURL(rankingUrl); };
			}
		}

		private void OnCodeButton(Button button)
		{
			AddChild<RedeemCodeMenu>();
		}
	}

	/// <summary>
	/// StartValidation parses the stored result and builds a jumper. UpdateSimulation advances it
	/// until Step is FINISHED, and for tournaments it chains each further stored jump. ValidateJump
	/// then compares the outcome and, unless DryRun is set, sends it.
	/// </summary>
	public class JumpSimulationState : ValidationModeState
	{
		/// <summary>
		/// Kept across a tournament's jumps and recreated when null or outside a tournament;
		/// StartValidation resets it for each validation.
		/// </summary>
		private JumpResult currentResult;

		/// <summary>
		/// Parsed from the stored race data; supplies the recorded timelines and player data.
		/// </summary>
		private JumpResult storedResult;

		private UnityEngine.GameObject replayObject;

		private UnityEngine.GameObject avatarPrefab;

		private JumperCamera replayJumper;

		private SkiJumperController liveJumper;

		public JumperCamera ReplayJumper
		{
			get
			{
				return replayJumper;
			}
			protected set
			{
				replayJumper = value;
			}
		}

		public SkiJumperController LiveJumper
		{
			get
			{
				return liveJumper;
			}
			protected set
			{
				liveJumper = value;
			}
		}

		/// <summary>
		/// A jump is valid only when the jumper exists and ended in LANDING_DONE; a crash fails. It
		/// then needs exact equality with kO. Status 2 marks success and -1 failure. DryRun only
		/// advances NextIndex and returns to IDLE without sending.
		/// </summary>
		public override void ValidateJump()
		{
			UncheckedGamesCommand.UncheckedGame storedJump = UncheckedGames.kN[CurrentIndex];
			if (LiveJumper == null)
			{
				DebugLog.Log("validation failed, LiveJumper is null");
			}
			var isValid = LiveJumper != null;
			if (LiveJumper != null)
			{
				isValid = isValid && LiveJumper.CurrentState == SkiJumperController.SkiJumperState.LANDING_DONE;
				if (!isValid)
				{
					DebugLog.Log("validation failed, jump resulted in crash");
				}
				else if (TournamentId > -1)
				{
					// A tournament (TournamentId > -1) is validated by its final score, and any other jump
					// by its distance. Both must exactly equal the stored value kO.
					isValid = isValid && LiveJumper.GetCurrentRound().FinalScore == storedJump.kO;
					if (!isValid)
					{
						DebugLog.LogError("validation failed, stored score = " + storedJump.kO + " simulated score = " + LiveJumper.GetCurrentRound().FinalScore);
					}
				}
				else
				{
					isValid = isValid && LiveJumper.GetCurrentRound().FinaleDistance == storedJump.kO;
					if (!isValid)
					{
						DebugLog.LogError("validation failed, stored distance = " + storedJump.kO + " simulated distance = " + LiveJumper.GetCurrentRound().FinaleDistance);
					}
				}
			}
			int status = 2;
			if (!isValid)
			{
				status = -1;
			}
			else
			{
				DebugLog.Log("validation succeeded");
			}
			LiveJumper = null;
			if (DryRun)
			{
				NextIndex = storedJump.kq + 1;
				Step = ValidationStep.IDLE;
				return;
			}
			storedJump.kR = isValid;
			CheckedGameCommand command = null;
			if (TournamentId > -1)
			{
				command = new CheckedGameCommand(this, TournamentId, storedJump.kp, status, string.Empty, storedJump.kn);
			}
			else
			{
				command = new CheckedGameCommand(this, GetTrackId(), (int)Weather, storedJump.kp, status, string.Empty, storedJump.kn);
			}
			// The index moves on before the command is sent, so the dialog's result refers to the
			// previous entry.
			CurrentIndex++;
			DebugLog.Log("sending setcheckedgame " + isValid);
			State.GetState<CommandDialog>().AddCommand(command);
			AddChild<CommandDialog>();
		}

		/// <summary>
		/// Rebuilds the jumper for every jump and destroys any previous replay avatar. The flight
		/// curve is parsed with the invariant culture, so "1.5,2" gives [1.5, 2].
		/// </summary>
		public override void SetupJumper()
		{
			LiveJumper = null;
			if (replayObject != null)
			{
				UnityEngine.Object.Destroy(replayObject);
				replayObject = null;
			}
			avatarPrefab = (UnityEngine.GameObject)Race.Base.AssetLoader.Load("Avatar/Games.SkiJumping/Avatar.prefab");
			if (avatarPrefab == null)
			{
				DebugLog.LogError("could not find avatar");
			}
			if (ShowJumper)
			{
				replayObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(avatarPrefab);
				replayObject.name = "JumperReplay";
			}
			else
			{
				replayObject = null;
			}
			XmlGameTrack track = (XmlGameTrack)State.GetState<AccountState>().Edition.GetTrack(TrackName);
			string[] curveValues = track.FlightCurve.Split(',');
			List<float> referenceAngles = curveValues.Select<string, float>(value => float.Parse(value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
			// A tournament reuses its existing result, so all of its jumps go into one result.
			if ((TournamentId < 0 || ReferenceEquals(currentResult, null)))
			{
				currentResult = new JumpResult((JumpRoundBase.DataType)storedResult.RoundType, storedResult.Credit, storedResult.Player, (JumperAppearance)storedResult.Appearance, storedResult.PhysicsRevision);
			}
			// The physics object becomes LiveJumper, and the camera is pointed at it and reset.
			SkiJumpPhysics physics = new SkiJumpPhysics(GetJumperConstants(), replayObject, currentResult, false);
			physics.JumpMeters = track.Kpoint;
			physics.JumpEffects = ReplayJumper;
			physics.ReferenceAngles = referenceAngles;
			LiveJumper = physics;
			ReplayJumper.jumperState = LiveJumper;
			if (ShowJumper)
			{
				ReplayJumper.jumper = replayObject;
			}
			else
			{
				ReplayJumper.jumper = null;
			}
			ReplayJumper.Reset();
		}

		/// <summary>
		/// A parse failure skips the simulation and moves straight to FINISHED, with LiveJumper
		/// still null from the previous validation.
		/// </summary>
		public override void StartValidation(UncheckedGamesCommand.UncheckedGame storedJump)
		{
			if (JumpResult.TryLoad(storedJump.kQ, out storedResult))
			{
				DebugLog.Log("starting validation simulation " + storedResult.Player.Nickname);
				currentResult = null;
				SetupJumper();
				LiveJumper.Start();
				// Called after Start, because SetRaceScore only applies while the state is SITTING
				// or earlier.
				SetRaceScore(storedJump.kn);
				// The first stored jump's timeline, start frame and control mode are fed in so the
				// simulation replays the recorded input.
				LiveJumper.GetCurrentJump().Timeline = storedResult.Jumps[0].Timeline;
				LiveJumper.GetCurrentJump().StartFrame = storedResult.Jumps[0].StartFrame;
				LiveJumper.BeginnerControls = storedResult.Jumps[0].BeginnerControls;
				LiveJumper.BeginWind();
				Step = ValidationStep.SIMULATING;
			}
			else
			{
				DebugLog.LogError("could not parse racedata '" + storedJump.kQ + "', disqualifying");
				Step = ValidationStep.FINISHED;
			}
		}

		/// <summary>
		/// Destroys the replay avatar and the "Track" and "TrackShared" roots loaded by OnEnable2.
		/// </summary>
		public override void OnDisable2()
		{
			ReplayJumper = null;
			LiveJumper = null;
			if (replayObject != null)
			{
				UnityEngine.Object.Destroy(replayObject);
				replayObject = null;
			}
			UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("Track"));
			UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("TrackShared"));
			base.OnDisable2();
		}

		/// <summary>
		/// Loads the shared scene before the track scene. A timeScale of 10 runs Unity game time
		/// ten times faster.
		/// </summary>
		public override void OnEnable2()
		{
			base.OnEnable2();
			LoadScene(TrackName + "Shared", true);
			LoadScene(TrackName, true);
			UnityEngine.Time.timeScale = 10f;
		}

		/// <summary>
		/// The camera is created here, before any validation, because SetupJumper uses
		/// ReplayJumper.
		/// </summary>
		protected override void OnLogin()
		{
			base.OnLogin();
			ReplayJumper = new JumperCamera();
			DebugLog.SetRootActive("TrackShared", true);
			DebugLog.Log("sending login");
			State.GetState<CommandDialog>().AddLogin(Nickname, DebugLog.HashPassword(Password));
			AddChild<CommandDialog>();
		}

		public override void SetRaceScore(int score)
		{
			if ((LiveJumper != null && LiveJumper.GetCurrentRound() != null))
			{
				if (LiveJumper.CurrentState <= SkiJumperController.SkiJumperState.SITTING)
				{
					LiveJumper.GetCurrentRound().Credit = score;
				}
			}
		}

		/// <summary>
		/// Outside a tournament, landing or crashing finishes the step. In a tournament, the
		/// round's JumpCount indexes the next stored jump; for example, with two stored jumps, the
		/// first landing replays Jumps[1] and the second finishes.
		/// </summary>
		public override void UpdateSimulation()
		{
			if (LiveJumper != null)
			{
				LiveJumper.Update();
				if (ReplayJumper != null)
				{
					ReplayJumper.Update();
				}
				if (TournamentId < 0)
				{
					if ((LiveJumper.CurrentState == SkiJumperController.SkiJumperState.LANDING_DONE || LiveJumper.CurrentState == SkiJumperController.SkiJumperState.CRASH))
					{
						Step = ValidationStep.FINISHED;
					}
				}
				else
				{
					if (LiveJumper.CurrentState == SkiJumperController.SkiJumperState.LANDING_DONE)
					{
						int jumpCount = LiveJumper.GetCurrentRound().JumpCount;
						if (jumpCount < storedResult.Jumps.Count)
						{
							SetupJumper();
							LiveJumper.Start();
							LiveJumper.GetCurrentJump().Timeline = storedResult.Jumps[jumpCount].Timeline;
							LiveJumper.GetCurrentJump().StartFrame = storedResult.Jumps[jumpCount].StartFrame;
							LiveJumper.BeginnerControls = storedResult.Jumps[jumpCount].BeginnerControls;
							LiveJumper.BeginWind();
						}
						else
						{
							Step = ValidationStep.FINISHED;
						}
					}
					if (LiveJumper.CurrentState == SkiJumperController.SkiJumperState.CRASH)
					{
						Step = ValidationStep.FINISHED;
					}
				}
			}
		}

		/// <summary>
		/// Looks up constants by track and tournament id, and logs an error and returns null when
		/// none exist.
		/// </summary>
		private XmlAppJumperConstants GetJumperConstants()
		{
			XmlAppJumperPhysics physics = ConfigApp.Get<XmlAppSectionJumperPhysics>().GetJumperPhysics(GetTrackId(), TournamentId);
			if (ReferenceEquals(physics, null))
			{
				DebugLog.LogError("could not obtain JumperConstants, trackid " + GetTrackId() + ", tournamentid " + TournamentId);
				return null;
			}
			return physics.JumperConstants;
		}
	}

	/// <summary>
	/// Fields are serialized by protobuf under member numbers 1 and 2.
	/// </summary>
	[ProtoBuf.ProtoContract]
	public class JumperAppearance : RoundSettings
	{
		[ProtoBuf.ProtoMember(1)]
		public int Suit;

		[ProtoBuf.ProtoMember(2)]
		public float DressColor;

		public JumperAppearance()
			: base()
		{
		}

		/// <summary>
		/// A missing key, or a value that fails to parse or overflows, leaves that field at its
		/// default of 0, and no exception escapes.
		/// </summary>
		public JumperAppearance(XmlDictionary values)
			: base()
		{
			string value;
			if (values.TryGetValue("DressColor", out value))
			{
				try
				{
					DressColor = Convert.ToSingle(value);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			if (values.TryGetValue("Suit", out value))
			{
				try
				{
					Suit = Convert.ToInt32(value);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
		}
	}
}
