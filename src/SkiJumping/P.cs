using System;
using System.Collections.Generic;
using System.Linq;
using B;
using C;
using c;
using Magic;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
namespace SkiJumping
{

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

		private string lastQualificationMessage = string.Empty;

		private XmlTrackActivatorEntry[] trackActivators;

		protected string currentTrackName;

		private bool isTrackLocked;

		protected Button selectedButton;

		private XmlTrackActivatorEntry qualifierEntry;

		private Cu.CV tournament;

		private bool isCountdownRunning;

		protected XmlTrackActivatorEntry trackEntry;

		private CO competitionRank;

		public TrackSelectMenu()
			: base()
		{
		}

		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			// When a profile, ranking or ck child closes while a mode was chosen, the flow
			// continues with the connection check. It goes on only for an online profile;
			// otherwise the pending choice is dropped.
			if (selectedButton != null && IsQualifyingChild(child))
			{
				if (State.GetState<C.ProfileState>().B().IsOnline)
				{
					ShowConnectionCheck();
				}
				else
				{
					selectedButton = null;
				}
				return;
			}
			if (child is RedeemCodeMenu && ((RedeemCodeMenu)child).wasCallbackPending)
			{
				RefreshLayout(currentTrackName);
			}
			CommandDialog dialog = child as CommandDialog;
			if (dialog != null)
			{
				TrackActivationCommand activationCommand = dialog.GetCommand<TrackActivationCommand>();
				if (activationCommand != null)
				{
					// The activation data is stored only when the command succeeded, the dialog
					// was not cancelled, and a payload was returned. The activator list is re-read
					// in every case, so it reflects whatever is currently stored.
					if (!activationCommand.E() && !dialog.e() && activationCommand.KR != null)
					{
						State.GetState<UserConfigState>().B().TrackActivation.Encoded = activationCommand.KR;
						State.GetState<UserConfigState>().B().TrackActivation.UpdateXml();
						State.GetState<UserConfigState>().F();
						State.GetState<TrackActivationMenu>().LastServerTime = activationCommand.Kr;
						State.GetState<TrackActivationMenu>().ActivationDate = activationCommand.Kq;
					}
					trackActivators = State.GetState<UserConfigState>().B().TrackActivation.GetDecoded().Tracks;
					ChangeTrack(null);
				}
				CompetitionRanksCommand ranksCommand = dialog.GetCommand<CompetitionRanksCommand>();
				if (ranksCommand != null && !ranksCommand.E() && !dialog.e())
				{
					State.GetState<ModeGameMenu>().CompetitionRanks = ranksCommand.kc;
					RefreshLayout(currentTrackName);
				}
				CU qualificationCommand = dialog.GetCommand<CU>();
				if (!dialog.e() && qualificationCommand != null && !qualificationCommand.E())
				{
					// A given server message is shown only once. Its MessageDialog close path then
					// calls StartRace, so a repeated message starts the race directly.
					if (!string.IsNullOrEmpty(qualificationCommand.LM) && !lastQualificationMessage.Equals(qualificationCommand.LM))
					{
						lastQualificationMessage = qualificationCommand.LM;
						base.AddChild<MessageDialog>();
						State.GetState<MessageDialog>().Text.A(qualificationCommand.LM);
					}
					else
					{
						StartRace();
					}
				}
				Cu tournamentCommand = dialog.GetCommand<Cu>();
				if (!dialog.e() && tournamentCommand != null)
				{
					if (!tournamentCommand.E() && tournamentCommand.Lm != null)
					{
						tournament = tournamentCommand.Lm;
						State.GetState<UserConfigState>().B().TournamentId = tournamentCommand.Lm.LO;
						if (!string.IsNullOrEmpty(tournamentCommand.Lm.LP))
						{
							base.AddChild<MessageDialog>();
							State.GetState<MessageDialog>().Text.A(tournamentCommand.Lm.LP);
						}
						else
						{
							StartRace();
						}
					}
					else
					{
						ButtonTournament.a(false);
					}
				}
				// When the dialog was cancelled, the track view is re-applied so the buttons match
				// the unchanged state.
				if (dialog.e())
				{
					ChangeTrack(null);
				}
				return;
			}
			TrackActivationMenu activationMenu = child as TrackActivationMenu;
			if (activationMenu != null)
			{
				// Result 0 is success. Only then is the race calendar loaded for the chosen mode;
				// an inactive result only refreshes the layout.
				if (activationMenu.Result == 0 || activationMenu.Result == TrackActivationMenu.ActivationResult.RESULT_TRACK_INACTIVE)
				{
					trackActivators = State.GetState<UserConfigState>().B().TrackActivation.GetDecoded().Tracks;
					RefreshLayout(currentTrackName);
					if (activationMenu.Result == 0)
					{
						LoadRaceCalendar();
					}
					return;
				}
			}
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
			if (child is cB && ((cB)child).lM)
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

		public override void OnDisable2()
		{
			State.GetState<ModeGameMenu>().SetSkierVisible(true);
			State.GetState<UserConfigState>().F();
			base.OnDisable2();
		}

		public override void OnEvent(object eventData, ref bool handled)
		{
			base.OnEvent(eventData, ref handled);
			// Ranks are refetched only for a non-default profile. The check on selectedButton
			// being null avoids interfering with a mode start already in progress.
			if (eventData is C.ProfileState.ProfileChangedEvent && selectedButton == null)
			{
				ButtonTournament.a(false);
				if (!State.GetState<C.ProfileState>().B().IsDefaultProfile)
				{
					State.GetState<CommandDialog>().A(new CompetitionRanksCommand(null));
					State.GetState<CommandDialog>().LZ = true;
					base.AddChild<CommandDialog>();
				}
			}
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			ButtonNextTrack.OnClick = ButtonPrevTrack.OnClick = ChangeTrack;
			ButtonQualification.OnClick = OnModeButton;
			ButtonTournament.OnClick = OnModeButton;
			ButtonTraining.OnClick = OnModeButton;
			ButtonCode.OnClick = OnCodeButton;
			selectedButton = null;
			CanvasTournamentClosed.OQ = CanvasTournamentNotStarted.OQ = CanvasTournamentRunning.OQ = false;
			// Missing activation data or ranks are first fetched through one CommandDialog. Track
			// selection then happens when that dialog closes, in OnChildClosed; otherwise it
			// happens immediately.
			bool needsActivation = !State.GetState<UserConfigState>().B().TrackActivation.HasXml;
			bool needsRanks = State.GetState<ModeMenu>().CompetitionRanks == null;
			string editionId = State.GetState<AccountState>().Kf.Id;
			bool hasRequests = false;
			TrackActivationCommand activationCommand;
			if (needsActivation)
			{
				activationCommand = new TrackActivationCommand(null, editionId);
				if (State.GetState<C.ProfileState>().B().IsDefaultProfile)
				{
					State.GetState<CommandDialog>().a(activationCommand);
				}
				else
				{
					State.GetState<CommandDialog>().A(activationCommand);
				}
				hasRequests = true;
			}
			if (needsRanks && !State.GetState<C.ProfileState>().B().IsDefaultProfile)
			{
				State.GetState<CommandDialog>().A(new CompetitionRanksCommand(null));
				hasRequests = true;
			}
			if (!needsActivation)
			{
				trackActivators = State.GetState<UserConfigState>().B().TrackActivation.GetDecoded().Tracks;
			}
			if (hasRequests)
			{
				State.GetState<CommandDialog>().LZ = true;
				State.GetState<CommandDialog>().Ly = Localizer.a("StateMenuTrackSelection.MessageRaceCalendar");
				base.AddChild<CommandDialog>();
			}
			else
			{
				ChangeTrack(null);
				State.GetState<ModeGameMenu>().SetSkierVisible(false);
			}
		}

		public override void UpdateCountdown()
		{
			base.UpdateCountdown();
			if (isCountdownRunning)
			{
				// LocalEndDate is compared with local time. Once the end has passed, the layout is
				// rebuilt, which clears isCountdownRunning and switches the display to the closed
				// canvas.
				TimeSpan remaining = trackEntry.LocalEndDate - DateTime.Now;
				if (remaining.TotalSeconds < 0)
				{
					RefreshLayout(State.GetState<AccountState>().A(trackEntry.TrackId));
				}
				else
				{
					string text = Localizer.a(TextTournamentInfo.E() + ".Running");
					text = text.Replace("[time]", FormatCountdown(remaining));
					TextTournamentInfo.A(text);
				}
			}
		}

		protected virtual bool IsQualifyingChild(ControlNode child)
		{
			return (child is c.ProfileState) || (child is RankingMenuState) || (child is ck);
		}

		protected virtual void RefreshButtons()
		{
			ImageLocked.OQ = false;
			LabelTrackNameLocked.OQ = false;
			LabelTrackName.OQ = true;
			ButtonQualification.a(!(qualifierEntry == null));
			ButtonTraining.a(true);
			ButtonTournament.a(false);
			if (trackEntry != null)
			{
				int trackId = State.GetState<AccountState>().B(currentTrackName);
				// Both bounds are exclusive here, whereas RefreshLayout treats the start as
				// inclusive (>=). At the exact start instant the canvas can therefore show the
				// tournament as running while the button stays disabled.
				bool isRunning = DateTime.Now > trackEntry.LocalStartDate && DateTime.Now < trackEntry.LocalEndDate;
				bool isQualified = competitionRank != null && competitionRank.kE;
				bool isSameTrack = trackId == trackEntry.TrackId;
				if ((isRunning && isQualified && isSameTrack))
				{
					ButtonTournament.a(true);
				}
			}
			// Outside online mode, the qualification and tournament buttons are always disabled,
			// overriding the settings above.
			if (((XmlGameEdition)State.GetState<AccountState>().Kf).OnlineMode != true)
			{
				Button qualificationButton = ButtonQualification;
				bool enabled = false;
				ButtonTournament.a(enabled);
				qualificationButton.a(enabled);
			}
		}

		private void ChangeTrack(Button button)
		{
			XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<UserConfigState>().B();
			List<XmlAppTrack> tracks = State.GetState<AccountState>().Kf.GetTracks();
			if (button == null && !string.IsNullOrEmpty(config.LastActivatedTrack))
			{
				string latestTrack = FindLatestActiveTrack();
				// A null button means the menu was opened or refreshed rather than clicked. If a
				// newer track has become active since the last visit, the menu jumps to it and
				// announces it instead of keeping the stored selection.
				if (!string.IsNullOrEmpty(latestTrack) && !latestTrack.Equals(config.LastActivatedTrack) && !latestTrack.Equals(config.TrackName))
				{
					config.LastActivatedTrack = latestTrack;
					config.TrackName = latestTrack;
					RefreshLayout(latestTrack);
					selectedButton = null;
					AddChild<MessageDialog>();
					string message = Localizer.a("StateMenuTrackSelection.MessageNewTrack");
					message = message.Replace("[track]", Localizer.a(latestTrack));
					State.GetState<MessageDialog>().Text.A(message);
					return;
				}
			}
			for (int index = 0; index < tracks.Count; index++)
			{
				// Reaching the last entry without a name match means the stored track name is not
				// in the edition's track list. It then falls back to the newest active track, or
				// to the first track when none is active.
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
					// Prev and Next are only enabled while a neighbour exists (see RefreshLayout),
					// so index stays within 0..Count-1. A null button keeps the same track, which
					// re-applies the layout.
					index = (ReferenceEquals(button, ButtonPrevTrack)) ? index - 1 : ((!ReferenceEquals(button, ButtonNextTrack)) ? index : index + 1);
					RefreshLayout(tracks[index].Name);
					break;
				}
			}
		}

		private void OnModeButton(Button button)
		{
			selectedButton = button;
			if (ReferenceEquals(selectedButton, ButtonTraining))
			{
				StartRace();
				return;
			}
			XmlProfile profile = State.GetState<C.ProfileState>().B();
			if (profile.IsDefaultProfile)
			{
				AddChild<c.ProfileState>();
			}
			else
			{
				ShowConnectionCheck();
			}
		}

		private void CheckRedeemCode()
		{
			XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<UserConfigState>().B();
			if (State.GetState<RedeemCodeMenu>().IsValidCode(config.BrireRoCode))
			{
				ButtonTraining.OQ = ButtonQualification.OQ = ButtonTournament.OQ = true;
				ButtonCode.OQ = false;
				RefreshButtons();
			}
			else
			{
				LockTrack();
				LabelActivation.A(string.Empty);
				ButtonTraining.OQ = (ButtonQualification.OQ = (ButtonTournament.OQ = false));
				ButtonCode.OQ = true;
			}
		}

		private void ShowConnectionCheck()
		{
			base.AddChild<cB>();
		}

		private string FormatDate(DateTime date)
		{
			string language = State.GetState<UserConfigState>().B().Language;
			string cultureName = State.GetState<AccountState>().Kf.Culture;
			System.Globalization.CultureInfo culture = Bm.A(cultureName, language);
			return date.ToString("g", culture);
		}

		private void LoadRaceCalendar()
		{
			if (ReferenceEquals(selectedButton, ButtonQualification))
			{
				State.GetState<CommandDialog>().A(new CU(null));
				AddChild<CommandDialog>();
			}
			else if (ReferenceEquals(selectedButton, ButtonTournament))
			{
				State.GetState<CommandDialog>().A(new Cu(null));
				AddChild<CommandDialog>();
			}
		}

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
				// A track counts as active when it is enabled or its start date has passed. Among
				// those, the one with the latest start wins; on equal start dates the highest
				// array index wins because the scan runs backwards.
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
				return State.GetState<AccountState>().A(trackActivators[latestIndex].TrackId);
			}
			// Callers test this result with IsNullOrEmpty, so an empty string means no track is
			// active.
			return string.Empty;
		}

		private XmlTrackActivatorEntry FindActivator(int trackId, bool isQualifier)
		{
			return trackActivators.FirstOrDefault(delegate(XmlTrackActivatorEntry entry)
			{
				return entry.TrackId == trackId && entry.IsQualifier == isQualifier;
			});
		}

		private void StartRace()
		{
			// StartRace is reached from dialog callbacks, so it does nothing unless a mode button
			// was chosen.
			if (ReferenceEquals(selectedButton, null))
			{
				return;
			}
			XmlUserConfig config = State.GetState<UserConfigState>().B();
			config.Weather = 3;
			if (ReferenceEquals(selectedButton, ButtonTraining))
			{
				config.RaceType = 0;
			}
			else if (ReferenceEquals(selectedButton, ButtonQualification))
			{
				config.RaceType = 2;
			}
			else if (ReferenceEquals(selectedButton, ButtonTournament))
			{
				config.RaceType = 3;
				// The tournament's weather and track override the defaults. The field is then
				// cleared so that a later dialog close cannot start the same tournament twice.
				config.Weather = tournament.Ls;
				config.TrackName = State.GetState<AccountState>().A(tournament.LS);
				tournament = null;
			}
			State.GetState<ModeMenu>().B();
		}

		private bool IsTrackAvailable(int trackId)
		{
			List<XmlAppTrack> tracks = State.GetState<AccountState>().Kf.GetTracks();
			return tracks.Any(delegate(XmlAppTrack track)
			{
				return track.Id == trackId;
			});
		}

		private void LockTrack()
		{
			isTrackLocked = true;
			if (qualifierEntry != null)
			{
				DateTime startDate = qualifierEntry.LocalStartDate;
				// Once the qualifier's start date has passed, the track is treated as open despite
				// being marked locked, and the normal button rules apply.
				if (DateTime.Now > startDate)
				{
					RefreshButtons();
					return;
				}
				LabelActivation.A(FormatDate(startDate));
			}
			ImageLocked.OQ = true;
			ButtonTournament.a(false);
			ButtonQualification.a(false);
			ButtonTraining.a(false);
			LabelTrackNameLocked.OQ = true;
			LabelTrackName.OQ = false;
		}

		private string FormatCountdown(TimeSpan remaining)
		{
			// The value is truncated toward zero, so fractions of a second are dropped. For
			// example, 3725.9 seconds gives 1 hour, 2 minutes and 5 seconds, shown as "1:02:05".
			// Hours are not wrapped at 24.
			int seconds = (int)remaining.TotalSeconds;
			int minutes = seconds / 60;
			int hours = minutes / 60;
			minutes -= hours * 60;
			seconds -= (hours * 3600 + minutes * 60);
			return hours + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
		}

		private void RefreshLayout(string trackName)
		{
			XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<UserConfigState>().B();
			config.TrackName = trackName;
			currentTrackName = trackName;
			isTrackLocked = false;
			isCountdownRunning = false;
			List<XmlAppTrack> tracks = State.GetState<AccountState>().Kf.GetTracks();
			ButtonNextTrack.a(false);
			ButtonPrevTrack.a(false);
			int trackId = -1;
			for (int index = 0; index < tracks.Count; index++)
			{
				if (trackName == tracks[index].Name)
				{
					trackId = tracks[index].Id;
					ButtonPrevTrack.a(index - 1 >= 0);
					ButtonNextTrack.a(index + 1 < tracks.Count);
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
			string displayName = Localizer.a(trackName);
			LabelTrackName.A(displayName);
			LabelTrackNameLocked.A(displayName);
			LabelActivation.A(string.Empty);
			LabelQualificationTimeValue.A("-- m");
			ImageTrack.A(Race.Base.al.B("Gui/Textures/Map" + trackName + ".jpg") as UnityEngine.Texture2D);
			XmlGameEdition edition = (XmlGameEdition)State.GetState<AccountState>().Kf;
			// The code track is gated by a redeemed code rather than by activation dates.
			if (!string.IsNullOrEmpty(edition.CodeTrack) && currentTrackName.Equals(edition.CodeTrack))
			{
				CheckRedeemCode();
			}
			else
			{
				ButtonCode.OQ = false;
				ButtonTraining.OQ = (ButtonQualification.OQ = (ButtonTournament.OQ = true));
				// The DebugLog.FE flag unlocks every track regardless of activation.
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
				// The threshold is stored in thousandths of a metre, and integer division drops
				// the remainder. For example, 120500 is shown as "120 m".
				threshold /= 1000;
				LabelQualificationTimeValue.A(string.Empty + threshold + " m");
				DateTime startDate = trackEntry.LocalStartDate;
				DateTime endDate = trackEntry.LocalEndDate;
				CanvasTournamentNotStarted.OQ = DateTime.Now < startDate;
				CanvasTournamentRunning.OQ = DateTime.Now >= startDate && DateTime.Now < endDate;
				CanvasTournamentClosed.OQ = DateTime.Now >= endDate;
				Canvas activeCanvas = CanvasTournamentNotStarted;
				if (CanvasTournamentNotStarted.OQ)
				{
					if (ImageLocked.OQ)
					{
						TextTournamentInfo.A(string.Empty);
					}
					else if (isQualified)
					{
						TextTournamentInfo.A(Localizer.a(TextTournamentInfo.E() + ".Qualified"));
					}
					else
					{
						TextTournamentInfo.A(Localizer.a(TextTournamentInfo.E() + ".NotQualified"));
					}
				}
				else if (CanvasTournamentRunning.OQ)
				{
					activeCanvas = CanvasTournamentRunning;
					string info = string.Empty;
					if (!isQualified)
					{
						info = Localizer.a(TextTournamentInfo.E() + ".NotQualified");
					}
					else
					{
						isCountdownRunning = true;
					}
					TextTournamentInfo.A(info);
				}
				else if (CanvasTournamentClosed.OQ)
				{
					activeCanvas = CanvasTournamentClosed;
					TextTournamentInfo.A(Localizer.a(TextTournamentInfo.E() + ".Over"));
				}
				Label startLabel = activeCanvas.GetControlById<Label>("LabelTournamentStartValue");
				if ((!ReferenceEquals(startLabel, null)))
				{
					startLabel.A(FormatDate(startDate));
				}
				Label endLabel = activeCanvas.GetControlById<Label>("LabelTournamentEndValue");
				if ((!ReferenceEquals(endLabel, null)))
				{
					endLabel.A(FormatDate(endDate));
				}
				Label timeLabel = activeCanvas.GetControlById<Label>("LabelTimeValue");
				if (!ReferenceEquals(timeLabel, null))
				{
					if ((ReferenceEquals(competitionRank, null) == false && (competitionRank.kf > 0) && (competitionRank.kF > 0)))
					{
						// kf is also stored in thousandths, so 123456 is shown as "123.46". The
						// label is filled only when both kf and kF are positive; otherwise "--" is
						// shown.
						float points = competitionRank.kf / 1000f;
						string pointsText = string.Format("{0:0.00}", points);
						string timeText = Localizer.a("StateMenuTrackSelection.LabelTimeValue");
						timeText = timeText.Replace("[points]", pointsText);
						timeText = timeText.Replace("[rank]", string.Empty + competitionRank.kF);
						timeLabel.A(timeText);
					}
					else
					{
						timeLabel.A("--");
					}
				}
			}
			else
			{
				CanvasTournamentClosed.OQ = CanvasTournamentRunning.OQ = CanvasTournamentNotStarted.OQ = false;
			}
			string rankingUrl = Localizer.a("EditionRankingUrl", string.Empty);
			if (string.IsNullOrEmpty(rankingUrl))
			{
				ButtonRanking.a(false);
			}
			else
			{
				string nickname = string.Empty;
				string rankingId = string.Empty;
				if (!State.GetState<C.ProfileState>().B().IsDefaultProfile)
				{
					nickname = State.GetState<C.ProfileState>().B().Player.Nickname;
					if ((CanvasTournamentRunning.OQ && trackEntry != null))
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
				ButtonRanking.a(true);
				// The lambda captures the URL with its placeholders already filled, so each
				// refresh replaces the handler with a current one.
				ButtonRanking.OnClick = (Button button) => { UnityEngine.Application.OpenURL(rankingUrl); };
			}
		}

		private void OnCodeButton(Button button)
		{
			AddChild<RedeemCodeMenu>();
		}
	}

	public class JumpSimulationState : cQ
	{
		private JumpResult currentResult;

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

		public override void ValidateJump()
		{
			CP.Cp storedJump = MX.kN[Mw];
			if (LiveJumper == null)
			{
				DebugLog.a("validation failed, LiveJumper is null");
			}
			var isValid = LiveJumper != null;
			if (LiveJumper != null)
			{
				isValid = isValid && LiveJumper.CurrentState == SkiJumperController.SkiJumperState.LANDING_DONE;
				if (!isValid)
				{
					DebugLog.a("validation failed, jump resulted in crash");
				}
				else if (MU > -1)
				{
					// A tournament (MU > -1) is validated by its final score, and any other jump
					// by its distance. Both must exactly equal the stored value kO.
					isValid = isValid && LiveJumper.GetCurrentRound().FinalScore == storedJump.kO;
					if (!isValid)
					{
						DebugLog.A("validation failed, stored score = " + storedJump.kO + " simulated score = " + LiveJumper.GetCurrentRound().FinalScore);
					}
				}
				else
				{
					isValid = isValid && LiveJumper.GetCurrentRound().FinaleDistance == storedJump.kO;
					if (!isValid)
					{
						DebugLog.A("validation failed, stored distance = " + storedJump.kO + " simulated distance = " + LiveJumper.GetCurrentRound().FinaleDistance);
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
				DebugLog.a("validation succeeded");
			}
			LiveJumper = null;
			// In this branch the next item index is recorded and no result is sent to the server.
			if (MW)
			{
				MY = storedJump.kq + 1;
				MZ = cq.mB;
				return;
			}
			storedJump.kR = isValid;
			Cs command = null;
			if (MU > -1)
			{
				command = new Cs(this, MU, storedJump.kp, status, string.Empty, storedJump.kn);
			}
			else
			{
				command = new Cs(this, e(), (int)MV, storedJump.kp, status, string.Empty, storedJump.kn);
			}
			// The cursor advances only after the command has been built from the current stored
			// jump.
			Mw++;
			DebugLog.a("sending setcheckedgame " + isValid);
			State.GetState<CommandDialog>().A(command);
			AddChild<CommandDialog>();
		}

		public override void SetupJumper()
		{
			LiveJumper = null;
			if (replayObject != null)
			{
				UnityEngine.Object.Destroy(replayObject);
				replayObject = null;
			}
			avatarPrefab = (UnityEngine.GameObject)Race.Base.al.B("Avatar/Games.SkiJumping/Avatar.prefab");
			if (avatarPrefab == null)
			{
				DebugLog.A("could not find avatar");
			}
			if (Mv)
			{
				replayObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(avatarPrefab);
				replayObject.name = "JumperReplay";
			}
			else
			{
				replayObject = null;
			}
			XmlGameTrack track = (XmlGameTrack)State.GetState<AccountState>().Kf.GetTrack(Mu);
			string[] curveValues = track.FlightCurve.Split(',');
			List<float> referenceAngles = curveValues.Select<string, float>(value => float.Parse(value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
			// Tournaments reuse one JumpResult across their consecutive jumps, so each new jump
			// adds to the same round. A non-tournament replay rebuilds the result from the stored
			// data on every setup.
			if ((MU < 0 || ReferenceEquals(currentResult, null)))
			{
				currentResult = new JumpResult((JumpRoundBase.DataType)storedResult.Mk, storedResult.Mg, storedResult.MK, (JumperAppearance)storedResult.Mj, storedResult.MJ);
			}
			SkiJumpPhysics physics = new SkiJumpPhysics(GetJumperConstants(), replayObject, currentResult, false);
			physics.JumpMeters = track.Kpoint;
			physics.JumpEffects = ReplayJumper;
			physics.ReferenceAngles = referenceAngles;
			LiveJumper = physics;
			ReplayJumper.jumperState = LiveJumper;
			if (Mv)
			{
				ReplayJumper.jumper = replayObject;
			}
			else
			{
				ReplayJumper.jumper = null;
			}
			ReplayJumper.Reset();
		}

		public override void StartValidation(CP.Cp storedJump)
		{
			if (JumpResult.TryLoad(storedJump.kQ, out storedResult))
			{
				DebugLog.a("starting validation simulation " + storedResult.MK.Mf);
				currentResult = null;
				SetupJumper();
				LiveJumper.Start();
				SetRaceScore(storedJump.kn);
				LiveJumper.GetCurrentJump().Timeline = storedResult.Jumps[0].Timeline;
				LiveJumper.GetCurrentJump().StartFrame = storedResult.Jumps[0].StartFrame;
				LiveJumper.BeginnerControls = storedResult.Jumps[0].BeginnerControls;
				LiveJumper.BeginWind();
				MZ = cq.mb;
			}
			else
			{
				DebugLog.A("could not parse racedata '" + storedJump.kQ + "', disqualifying");
				MZ = cq.mC;
			}
		}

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

		public override void OnEnable2()
		{
			base.OnEnable2();
			A(Mu + "Shared", true);
			A(Mu, true);
			// Simulation runs ten times faster than real time, since replays are only validated
			// and not watched.
			UnityEngine.Time.timeScale = 10f;
		}

		protected override void OnLogin()
		{
			base.OnLogin();
			ReplayJumper = new JumperCamera();
			DebugLog.A("TrackShared", true);
			DebugLog.a("sending login");
			State.GetState<CommandDialog>().A(Mt, DebugLog.B(MT));
			AddChild<CommandDialog>();
		}

		public override void SetRaceScore(int score)
		{
			if ((LiveJumper != null && LiveJumper.GetCurrentRound() != null))
			{
				// The score is applied only before the jumper leaves its initial state, so a
				// running jump is never rescored.
				if (LiveJumper.CurrentState <= 0)
				{
					LiveJumper.GetCurrentRound().Mg = score;
				}
			}
		}

		public override void UpdateSimulation()
		{
			if (LiveJumper != null)
			{
				LiveJumper.Update();
				if (ReplayJumper != null)
				{
					ReplayJumper.Update();
				}
				if (MU < 0)
				{
					if ((LiveJumper.CurrentState == SkiJumperController.SkiJumperState.LANDING_DONE || LiveJumper.CurrentState == SkiJumperController.SkiJumperState.CRASH))
					{
						MZ = cq.mC;
					}
				}
				else
				{
					if (LiveJumper.CurrentState == SkiJumperController.SkiJumperState.LANDING_DONE)
					{
						int jumpCount = LiveJumper.GetCurrentRound().JumpCount;
						// Each landing starts the next stored jump until all the recorded jumps
						// have been replayed. A crash ends validation immediately.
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
							MZ = cq.mC;
						}
					}
					if (LiveJumper.CurrentState == SkiJumperController.SkiJumperState.CRASH)
					{
						MZ = cq.mC;
					}
				}
			}
		}

		private XmlAppJumperConstants GetJumperConstants()
		{
			XmlAppJumperPhysics physics = ConfigApp.Get<XmlAppSectionJumperPhysics>().GetJumperPhysics(e(), MU);
			if (ReferenceEquals(physics, null))
			{
				DebugLog.A("could not obtain JumperConstants, trackid " + e() + ", tournamentid " + MU);
				return null;
			}
			return physics.JumperConstants;
		}
	}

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

		public JumperAppearance(XmlDictionary values)
			: base()
		{
			string value;
			// A missing or unparsable value leaves the field at its default rather than throwing.
			// A bad DressColor does not prevent Suit from loading.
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
