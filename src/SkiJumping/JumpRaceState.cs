/*
 * Runs one ski-jump race: on enable it reads the user config for track, weather, race type and
 * tournament, loads the shared track scene, the track and the HUD, and looks up jumper physics for
 * that track and tournament. InitWorld, registered as a world callback, picks a device quality
 * tier, and SetupCameras builds the JumperCamera, links the replay camera and opens the race start
 * menu or a test-asset replay. PrepareJumper then builds a fresh jumper for a live run or a
 * replay, wiring physics, cameras, sound and input, and UpdateJumpers drives them each frame.
 * OnDisable2 tears the jumper, scenes and ad cache down again.
 */
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System.Linq;
using ProtoBuf;
using System.IO;
using B;
using UnityEngine;
using System.Collections.Generic;
using c;
using C;
using static C.Ranking;
using d;
using b;
using Race.Base;

namespace SkiJumping
{
    public class JumpRaceState : RaceModeState
    {
        /// <summary>
        /// Declared from weakest to strongest. DetectQuality tests Quality &lt;= LOW_GPU, so the
        /// member order matters, and configured integer qualities are cast straight onto these
        /// members.
        /// </summary>
        public enum GameQuality
        {
            LOW_GPU_CPU,
            LOW_GPU,
            NORMAL
        }

        public Control GetMenuControl()
        {
            return this.menuControl;
        }

        private void SetMenuControl(Control p)
        {
            this.menuControl = p;
        }

        public Control GetHudControl()
        {
            return this.hudControl;
        }

        private void SetHudControl(Control p)
        {
            this.hudControl = p;
        }

        public bool IsTrackReady()
        {
            return this.trackReady;
        }

        protected void SetTrackReady(bool p)
        {
            this.trackReady = p;
        }

        public JumperInput GetReplayDirector()
        {
            return this.replayDirector;
        }

        protected void SetReplayDirector(JumperInput p)
        {
            this.replayDirector = p;
        }

        public SkiJumperController GetActiveJumper()
        {
            return this.activeJumper;
        }

        protected void SetActiveJumper(SkiJumperController p)
        {
            this.activeJumper = p;
        }

        public ReplayCamera GetReplayCamera()
        {
            return this.replayCamera;
        }

        protected void SetReplayCamera(ReplayCamera p)
        {
            this.replayCamera = p;
        }

        public JumperCamera GetCameraController()
        {
            return this.cameraController;
        }

        protected void SetCameraController(JumperCamera p)
        {
            this.cameraController = p;
        }

        /// <summary>
        /// Builds the session result from the profile nickname, the account edition and the
        /// profile's appearance settings. It reads jumperPhysics.Id, so OnEnable2 must have looked
        /// the physics up first.
        /// </summary>
        public override void InitSession()
        {
            Competitor competitor = new Competitor();
            C.ProfileState state = State.GetState<C.ProfileState>();
            competitor.Nickname = state.GetProfile().Player.Nickname;
            competitor.EditionId = State.GetState<AccountState>().Edition.Id;
            JumperAppearance appearance = new JumperAppearance(state.GetProfile().Settings);
            this.session = new JumpResult(RaceModeState.GetDataType(base.GetRaceType()), base.GetCredit(), competitor, appearance, this.jumperPhysics.Id);
        }

        public override void PrepareJumper(bool p)
        {
            // The old jumper's references held by sound, the camera controller and the replay
            // camera are cleared before its GameObject is destroyed and rebuilt.
            base.SetReplaying(p);
            this.soundController = null;
            this.GetCameraController().jumperState = null;
            if (this.GetReplayCamera())
            {
                this.GetReplayCamera().Target = null;
            }

            this.SetActiveJumper(null);
            if (this.jumperObject != null)
            {
                Object.Destroy(this.jumperObject);
                this.jumperObject = null;
            }

            this.avatarPrefab = (GameObject)AssetLoader.Load("Avatar/Games.SkiJumping/Avatar.prefab");
            if (this.avatarPrefab == null)
            {
                DebugLog.LogError("could not find avatar", null);
            }

            // The same avatar prefab serves live runs and replays; only the object name tells them
            // apart.
            this.jumperObject = (GameObject)Object.Instantiate(this.avatarPrefab);
            this.jumperObject.name = p ? "JumperReplay" : "Jumper";
            string trackName = State.GetState<UserConfigState>().GetConfig().TrackName;
            XmlGameTrack track = (XmlGameTrack)State.GetState<AccountState>().Edition.GetTrack(trackName);
            DebugLog.LogWarning(LogCat.PHYSICS, "K-Point: " + track.Kpoint);
            // FlightCurve is a comma-separated list parsed with the invariant culture, so
            // "0.5,1.25" becomes [0.5, 1.25] whatever the device locale; an entry that isn't a
            // number makes float.Parse throw.
            string[] curveValues = track.FlightCurve.Split(new char[] { ',' });
            List<float> flightCurve = curveValues.Select<string, float>(ParseFloat).ToList();
            SkiJumpPhysics physics = new SkiJumpPhysics(this.jumperPhysics.JumperConstants, this.jumperObject, this.session, p);
            physics.JumpMeters = track.Kpoint;
            // finishArea is found in SetupCameras, so that must have run before the first
            // PrepareJumper.
            physics.GlideProgress = this.finishArea.transform.position.z;
            physics.JumpEffects = this.GetCameraController();
            physics.ReferenceAngles = flightCurve;
            this.SetActiveJumper(physics);
            if (this.GetReplayCamera())
            {
                this.GetReplayCamera().Target = this.GetActiveJumper().SkierModel;
                this.GetReplayCamera().Enabled = false;
            }

            // The camera controller gets jumper and jumperState before SetActive and Reset,
            // because Reset returns early while jumper is null.
            this.GetCameraController().jumperState = this.GetActiveJumper();
            this.GetCameraController().jumper = this.jumperObject;
            this.GetCameraController().SetActive(true);
            this.GetCameraController().Reset();
            XmlGameUserConfig gameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
            SoundGroupPair ambience = gameUserConfig.SoundVolumes.Find(IsAmbience);
            // Sound runs when there is no ambience volume entry or its value is exactly 1; an
            // ambience volume of 0.5, for example, leaves soundController null.
            bool soundOn = ambience == null || ambience.Value == 1f;
            if (soundOn)
            {
                this.soundController = new SkiSoundController(this.GetActiveJumper());
                if (this.GetReplayCamera())
                {
                    // With sound on, the replay camera is retargeted from the skier model to the
                    // bck_c bone inside it.
                    this.GetReplayCamera().Target = this.jumperObject.transform.Find("SkierModel").Find("SkierOffset").Find("Skier").Find("RootBone").Find("bck_c").gameObject;
                    this.GetReplayCamera().Enabled = false;
                }
            }

            // Live runs get a JumperInput on the new jumper. Replays get none, so UpdateJumpers
            // skips the director step.
            this.SetReplayDirector(p ? null : new JumperInput(this.GetActiveJumper()));
            GameObject marker = GameObject.Find("MarkerTutorial");
            if (marker != null)
            {
                // The tutorial marker starts hidden on each new jumper; ConfigureMode(true) shows
                // it again.
                marker.GetComponent<MeshRenderer>().enabled = false;
            }
        }

        /// <summary>
        /// The camera controller is dropped here and recreated by SetupCameras on the next entry.
        /// </summary>
        public override void OnDisable2()
        {
            this.SetCameraController(null);
            this.SetActiveJumper(null);
            this.soundController = null;
            if (this.jumperObject != null)
            {
                Object.Destroy(this.jumperObject);
                this.jumperObject = null;
            }

            // Emptying the ad cache makes SetAdVisible look each ad object up again in the newly
            // loaded scenes.
            this.ads.Clear();
            State.GetState<App.Ads.Telemetry>().SendDigaData();
            Object.Destroy(GameObject.Find("Track"));
            Object.Destroy(GameObject.Find("TrackShared"));
            Object.Destroy(GameObject.Find("Hud"));
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            SetMenuControl(GuiReader.Read("StateGameRaceJumpResult"));
            SetHudControl(GuiReader.Read("StateGameRaceJumping"));
            // Sub-canvases from a previous race are discarded before the new one starts.
            CanvasJumpInfoSubs.Clear();
            XmlUserConfig userConfig = State.GetState<UserConfigState>().GetConfig();
            SetTrackName(userConfig.TrackName);
            TrackId = State.GetState<AccountState>().GetTrackIndex(GetTrackName());
            SetWeather((Weather)userConfig.Weather);
            SetRaceType((RaceType)userConfig.RaceType);
            // Tournament id stays -1 for every race type except TOURNAMENT and PRIVATETOURNAMENT.
            SetTournamentId(-1);
            if (GetRaceType() == RaceType.TOURNAMENT || GetRaceType() == RaceType.PRIVATETOURNAMENT)
            {
                SetTournamentId(userConfig.TournamentId);
            }

            // Track readiness and credit start cleared on each entry; ConfigureMode and
            // ApplyCredit set them later.
            SetTrackReady(false);
            SetCredit(0);
            SetCreditFactor(0f);
            // The shared scene is named after the track with "Shared" appended, so track "X" loads
            // "XShared", then "X", then "Hud".
            LoadScene(GetTrackName() + "Shared", false);
            LoadScene(GetTrackName(), true);
            LoadScene("Hud", true);
            RegisterWorldCallback("InitWorld", new InitWorldCallback(InitWorld));
            // Physics constants depend on both track and tournament. A null result is only logged,
            // and InitSession and PrepareJumper read this field later.
            jumperPhysics = ConfigApp.Get<XmlAppSectionJumperPhysics>().GetJumperPhysics(TrackId, GetTournamentId());
            if (jumperPhysics == null)
            {
                DebugLog.LogError("could not obtain JumperConstants, trackid " + TrackId + ", tournamentid " + GetTournamentId(), null);
            }
        }

        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            base.ApplyLayout(GuiReader.Read("ModeRace"));
            // All three ad slots start hidden; each SetAdVisible call also caches that slot's
            // GameObject.
            SetAdVisible("AdTop", false);
            SetAdVisible("AdBottom", false);
            SetAdVisible("AdResult", false);
            State.GetState<App.Ads.Telemetry>().SetAdTextures();
        }

        protected override void SetupCameras()
        {
            base.SetupCameras();
            this.finishArea = GameObject.Find("FinishArea");
            this.SetCameraController(new JumperCamera());
            GameObject gameObject = GameObject.Find("GameCamera");
            GameObject gameObject2 = GameObject.Find("Replay");
            // The replay camera is linked only when both GameCamera and Replay exist; otherwise it
            // stays unset and every GetReplayCamera check in this class skips its step.
            if (gameObject != null && gameObject2 != null)
            {
                this.SetReplayCamera((ReplayCamera)gameObject2.GetComponent("ReplayCamera"));
                if (this.GetReplayCamera() != null)
                {
                    this.GetReplayCamera().ControlledCamera = gameObject;
                }
            }

            // With LoadTestAsset set, the state opens ReplayPlaybackState on a session deserialised
            // from the "TestAsset" resource instead of the normal race menu.
            if (this.LoadTestAsset && !this.TestAssetLoaded)
            {
                TextAsset textAsset = (Resources.Load("TestAsset") as TextAsset);
                if (textAsset != null)
                {
                    using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
                    {
                        string text = Serializer.Deserialize<string>(memoryStream);
                        memoryStream.Close();
                        // The resource holds a protobuf-serialised string, and JumpResult.TryLoad
                        // parses that string into session.
                        JumpResult.TryLoad(text, out this.session);
                        DebugLog.Log("jumps loading done: " + this.session.Jumps.Count);
                    }
                }

                DebugLog.Log(this.session.ToString(), null);
                DebugLog.Log("loaded credit: " + this.session.Credit, null);
                ReplayPlaybackState state = State.GetState<ReplayPlaybackState>();
                state.ReplayData = this.session;
                // The early return keeps the race start menu from being added on top of the test
                // replay.
                this.AddChild<ReplayPlaybackState>();
                return;
            }

            this.AddChild<RaceStartMenuState>();
        }

        public void SetSession(JumpResult p)
        {
            this.session = p;
        }

        protected override void OnStateEntered(string p)
        {
            base.OnStateEntered(p);
            DebugLog.SetRootActive("Menu", false);
            DebugLog.SetRootActive("TrackShared", true);
        }

        /// <summary>
        /// Credit is copied into the current round only while a jumper with a current round exists
        /// and its state ordinal is at most 0.
        /// </summary>
        public override void ApplyCredit(int p, float y)
        {
            base.ApplyCredit(p, y);
            if (this.GetActiveJumper() != null && this.GetActiveJumper().GetCurrentRound() != null && this.GetActiveJumper().CurrentState <= 0)
            {
                this.GetActiveJumper().GetCurrentRound().Credit = p;
            }
        }

        public override void UpdateJumpers()
        {
            base.UpdateJumpers();
            // While paused, the base update runs but the jumper, camera and sound stand still.
            if (IsGamePaused())
            {
                return;
            }

            if (this.GetActiveJumper() != null)
            {
                if (this.GetReplayDirector() != null)
                {
                    // The director acts on the current jump's timeline at the jumper's frame index
                    // before the jumper advances, so input for this frame is applied first.
                    this.GetReplayDirector().Update(this.GetActiveJumper().GetCurrentJump().Timeline, this.GetActiveJumper().GetFrameIndex());
                }

                this.GetActiveJumper().Update();
            }

            // The camera updates after the jumper so it follows the position from this frame.
            if (this.GetCameraController() != null)
            {
                this.GetCameraController().Update();
            }

            if (this.soundController != null)
            {
                this.soundController.Update();
            }
        }

        /// <summary>
        /// p true switches to a training run with no tournament; false restores race type and
        /// tournament from the user config, as OnEnable2 does. The tutorial marker's visibility
        /// follows p.
        /// </summary>
        public void ConfigureMode(bool p)
        {
            this.SetTrackReady(p);
            if (p)
            {
                this.SetRaceType(RaceType.TRAINING);
                this.SetTournamentId(-1);
            }
            else
            {
                XmlUserConfig userConfig = State.GetState<UserConfigState>().GetConfig();
                this.SetRaceType((RaceType)userConfig.RaceType);
                this.SetTournamentId((GetRaceType() == RaceType.TOURNAMENT || GetRaceType() == RaceType.PRIVATETOURNAMENT) ? userConfig.TournamentId : -1);
            }

            GameObject gameObject = GameObject.Find("MarkerTutorial");
            if (gameObject != null)
            {
                gameObject.GetComponent<MeshRenderer>().enabled = p;
            }
        }

        /// <summary>
        /// Looks an ad up by GameObject name once and keeps it in ads; a failed lookup only
        /// triggers the assert and is cached as well.
        /// </summary>
        public void SetAdVisible(string p, bool y)
        {
            GameObject gameObject;
            if (!this.ads.TryGetValue(p, out gameObject))
            {
                gameObject = GameObject.Find(p);
                DebugLog.Assert(gameObject != null, "Failed to get ad with id " + p);
                this.ads.Add(p, gameObject);
            }

            gameObject.active = y;
        }

        /// <summary>
        /// Returning false reports to the world setup that the Track root is absent, and quality
        /// detection is then skipped.
        /// </summary>
        private bool InitWorld()
        {
            GameObject gameObject = GameObject.Find("Track");
            if (gameObject == null)
            {
                DebugLog.LogError("track root is missing", null);
                return false;
            }

            this.DetectQuality(gameObject);
            return true;
        }

        private void DetectQuality(GameObject p)
        {
            this.Quality = GameQuality.NORMAL;
            if (DebugLog.FE)
            {
                DebugLog.Log(LogCat.PHYSICS, "HW: Model=" + global::B.DeviceInfo.GetModel(), null);
                DebugLog.Log(LogCat.PHYSICS, "HW: Cpu=" + global::B.DeviceInfo.GetProcessorType(), null);
                string p2 = global::B.DeviceInfo.GetProcessorFrequency();
                // An empty frequency string counts as 0 MHz instead of being passed to
                // Convert.ToInt32.
                int num = (p2 == string.Empty) ? 0 : System.Convert.ToInt32(p2);
                DebugLog.Log(LogCat.PHYSICS, "HW: CpuFreq=" + num, null);
                DebugLog.Log(LogCat.PHYSICS, "HW: Width=" + Screen.width, null);
                DebugLog.Log(LogCat.PHYSICS, "HW: Height=" + Screen.height, null);
            }

            XmlAppSectionDeviceQuality xmlAppSectionDeviceQuality = ConfigApp.Get<XmlAppSectionDeviceQuality>();
            // A match on the device model wins; the processor, frequency and screen size rule is
            // consulted only when no model entry exists. With neither, Quality stays NORMAL.
            XmlAppQualityByDevice qualityByDevice = xmlAppSectionDeviceQuality.GetQualityByDevice(SystemInfo.deviceModel);
            if (qualityByDevice != null)
            {
                this.Quality = (GameQuality)qualityByDevice.Quality;
                DebugLog.Log(LogCat.PHYSICS, "found quality by device: " + this.Quality, null);
            }
            else
            {
                string p2 = global::B.DeviceInfo.GetProcessorFrequency();
                int num = (p2 == string.Empty) ? 0 : System.Convert.ToInt32(p2);
                XmlAppQualityBySpecs qualityBySpecs = xmlAppSectionDeviceQuality.GetQualityBySpecs(SystemInfo.processorType, num, Screen.width, Screen.height);
                if (qualityBySpecs != null)
                {
                    this.Quality = (GameQuality)qualityBySpecs.Quality;
                    DebugLog.Log(LogCat.PHYSICS, "found quality by specs: " + this.Quality, null);
                }
            }

            // Both low tiers, LOW_GPU_CPU and LOW_GPU, destroy every object tagged
            // DisableOnLowEndGPU in the loaded scenes.
            if (this.Quality <= GameQuality.LOW_GPU)
            {
                GameObject[] array = GameObject.FindGameObjectsWithTag("DisableOnLowEndGPU");
                if (array != null)
                {
                    GameObject[] array2 = array;
                    for (int i = 0; i < array2.Length; i++)
                    {
                        GameObject p2 = array2[i];
                        Object.Destroy(p2);
                    }
                }
            }
        }

        private static float ParseFloat(string p)
        {
            return float.Parse(p, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static bool IsAmbience(SoundGroupPair p)
        {
            // Matches the user-config volume entry whose Id equals the AMBIENCE sound group's enum
            // name.
            return p.Id == SoundCatalog.SoundGroup.AMBIENCE.ToString();
        }

        public List<Magic.Gui.Unity.Controls.Canvas> CanvasJumpInfoSubs = new List<Magic.Gui.Unity.Controls.Canvas>();

        public GameQuality Quality = GameQuality.NORMAL;

        public List<FriendEntry> Friends = new List<FriendEntry>();

        /// <summary>
        /// Cache of ad GameObjects by name, filled by SetAdVisible and emptied in OnDisable2.
        /// </summary>
        private readonly Dictionary<string, GameObject> ads = new Dictionary<string, GameObject>();

        private GameObject finishArea;

        private XmlAppJumperPhysics jumperPhysics;

        private SkiSoundController soundController;

        /// <summary>
        /// When set, SetupCameras replays the TestAsset resource in place of a normal race.
        /// </summary>
        public bool LoadTestAsset;

        public bool TestAssetLoaded;

        /// <summary>
        /// Result being recorded or replayed. InitSession creates it, SetSession and the test asset
        /// replace it, and every PrepareJumper hands it to the physics.
        /// </summary>
        private JumpResult session;

        private GameObject jumperObject;

        private GameObject avatarPrefab;

        private JumperCamera cameraController;

        private Control menuControl;

        private Control hudControl;

        private bool trackReady;
        
        private JumperInput replayDirector;

        private SkiJumperController activeJumper;

        private ReplayCamera replayCamera;
    }
}
