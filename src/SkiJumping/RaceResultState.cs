/*
 * Shows the results screen after a ski jump: OnEnable2 hides the top and bottom ads, wires the
 * five buttons, then either builds a two-row training ranking from the current jump and the stored
 * training ghost for the track, or opens the international list for other race types. Both the
 * national and international tabs end in ShowRanking, which finds the player's row by nickname and
 * passes the list to ShowRankings. ShowRankings clones the CanvasRank template once per extra row
 * and fills each row through FillRow, keeping the clones in rowCanvases so the next call can
 * remove them before drawing again. The R key and the restart and replay buttons leave for the
 * race start menu or for replay playback.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using UnityEngine;
using Race.Base;
using B;

namespace SkiJumping
{
    public class RaceResultState : State
    {
        /// <summary>
        /// Row cap used only on the mobile platform; with 12 entries on mobile, ShowRankings draws
        /// 9 rows (the template plus 8 clones), while other platforms draw all 12.
        /// </summary>
        protected const int MaxVisibleRanks = 9;

        public Magic.Gui.Unity.Controls.Button ButtonInternational;
        public Magic.Gui.Unity.Controls.Button ButtonMenu;
        public Magic.Gui.Unity.Controls.Button ButtonNational;
        public Magic.Gui.Unity.Controls.Button ButtonReplay;
        public Magic.Gui.Unity.Controls.Button ButtonRestart;
        public Magic.Gui.Unity.Controls.Canvas CanvasInternational;
        public Magic.Gui.Unity.Controls.Canvas CanvasMenu;
        public Magic.Gui.Unity.Controls.Canvas CanvasNational;
        public Magic.Gui.Unity.Controls.Canvas CanvasRank;
        public Magic.Gui.Unity.Controls.Canvas CanvasRanking;
        public Magic.Gui.Unity.Controls.Canvas CanvasRankingRoot;
        public Magic.Gui.Unity.Controls.Canvas CanvasRankingSwitch;
        public Magic.Gui.Unity.Controls.Label LabelRankTitle;
        public Magic.Gui.Unity.Controls.Label LabelRankTitleSub;
        /// <summary>
        /// Ranking lists read by ShowRanking for the national and international tabs; a list must
        /// be set before its tab is shown, and for non-training races OnEnable2 shows the
        /// international one straight away.
        /// </summary>
        public List<C.Ranking.FriendEntry> NationalEntries;
        public List<C.Ranking.FriendEntry> InternationalEntries;
        protected bool IsTournament;
        protected bool IsTraining;
        /// <summary>
        /// Clones made by ShowRankings for rows after the first; the template CanvasRank itself is
        /// never added here, so it survives every redraw.
        /// </summary>
        private readonly List<Magic.Gui.Unity.Controls.Canvas> rowCanvases = new List<Magic.Gui.Unity.Controls.Canvas>();

        public RaceResultState() { }
        public override void OnDisable2()
        {
            base.OnDisable2();

            this.rowCanvases.Clear();
        }

        public override void OnEnable2()
        {
            // Captured by the button delegates below so each handler calls back into this
            // instance.
            var state = this; // for closures

            base.OnEnable2();
            // Loads the layout named StateGameRaceFinished before any control field below is used.
            this.ApplyLayout(Magic.Gui.Unity.Reader.GuiReader.Read("StateGameRaceFinished"));

            // Only the result ad stays visible on this screen; the top and bottom race ads are
            // hidden.
            State.GetState<JumpRaceState>().SetAdVisible("AdTop", false);
            State.GetState<JumpRaceState>().SetAdVisible("AdBottom", false);
            State.GetState<JumpRaceState>().SetAdVisible("AdResult", true);

            this.ButtonRestart.OnClick = delegate(Magic.Gui.Unity.Controls.Button p)
                { state.StartRace(false); };
            this.ButtonReplay.OnClick = delegate(Magic.Gui.Unity.Controls.Button p)
                { state.StartRace(true); };
            this.ButtonMenu.OnClick = delegate(Magic.Gui.Unity.Controls.Button p)
                { State.GetState<c.MenuState>().Open(); };
            this.ButtonNational.OnClick = delegate(Magic.Gui.Unity.Controls.Button p)
                { state.ShowNational(); };
            this.ButtonInternational.OnClick = delegate(Magic.Gui.Unity.Controls.Button p)
                { state.ShowInternational(); };

            var raceState = State.GetState<JumpRaceState>();

            // Both flags are set before any ranking is drawn, because FillRow reads IsTournament
            // to choose the distance format.
            this.IsTournament = raceState.GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT;
            this.IsTraining = raceState.GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING;

            // When the race ran with a loaded test asset, the current round is written back with
            // protobuf to Assets/Resources/TestAsset.bytes; FileMode.Create truncates any old
            // file, so a null round leaves it empty.
            if (raceState.LoadTestAsset && raceState.TestAssetLoaded)
            {
                // save ghost
                DebugLog.Log("serializing ...", null);
                using (var f = new FileStream(
                    "Assets/Resources/TestAsset.bytes", FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    var m = raceState.GetActiveJumper().GetCurrentRound();
                    if (m != null)
                    {
                        Serializer.Serialize(f, m.Serialize());
                    }
                    f.Close();
                    DebugLog.Log("serialized", null);
                }
            }

            if (this.IsTraining)
            {
                // training race

                var log = (XmlGameUserConfig)
                    State.GetState<c.UserConfigState>().GetConfig();

                this.LabelRankTitle.SetText(Localizer.Get("LabelTraining"));
                this.CanvasRankingSwitch.Visible = false;

                var z = raceState.GetActiveJumper().GetCurrentRound(); // result ghosts
                // Stays true when the current jump beats the stored ghost or no ghost exists; it
                // decides both the two ranks and whether the ghost is overwritten.
                var rearmost = true;

                // Stored ghost bytes for this track, or null when no training ghost has been saved
                // for it yet.
                var data = log.TrainingGhosts
                    .Where(p => p.Track == raceState.GetTrackName())
                    .Select(p => p.Data)
                        .FirstOrDefault();

                // find previous ghost of training
                JumpResult ghostDataPrev;
                JumpResult.TryLoad(data, out ghostDataPrev);

                // Ties go to the stored ghost: with both at 95000, the current jump ranks 2 and is
                // not saved.
                if (ghostDataPrev != null &&
                    ghostDataPrev.FinaleDistance >= z.FinaleDistance)
                {
                    rearmost = false;
                }

                // Position of the current jump's row in result, later passed as the highlight
                // index.
                var index = 0;

                // The current jump is always listed; KY holds the rank shown in LabelRank, and a
                // Kx of -1 keeps LabelPercent from being filled.
                var result = new List<C.Ranking.FriendEntry>
                {
                    new C.Ranking.FriendEntry // add current data to rank
                    {
                        KX = z.Player.Nickname,
                        KV = z.Player.EditionId,
                        Kv = z.FinaleDistance,
                        KY = rearmost ? 1 : 2,
                        Kx = -1 // NA
                    }
                };

                if (ghostDataPrev != null)
                {
                    var r = new C.Ranking.FriendEntry // add previous data to rank
                    {
                        KX = ghostDataPrev.Player.Nickname,
                        KV = ghostDataPrev.Player.EditionId,
                        Kv = ghostDataPrev.FinaleDistance,
                        KY = rearmost ? 2 : 1,
                        Kx = -1 // NA
                    };

                    // Example: a ghost at 95000 and a current jump at 97000 give [current rank 1,
                    // ghost rank 2] with index 0; with the distances reversed the ghost is
                    // inserted first, shifting the current jump to index 1.
                    if (rearmost)
                    {
                        result.Add(r);
                    }
                    else
                    {
                        ++index;
                        result.Insert(0, r);
                    }
                }
                
                this.ShowRankings(result, index);

                // The ghost is replaced only by a better jump, after which the user config is
                // saved.
                if (rearmost)
                {
                    // update ghost data
                    var item = log.TrainingGhosts.Find(
                        delegate(XmlGameUserConfig.GhostDataPair p)
                        {
                            return p.Track == raceState.GetTrackName();
                        });

                    // Updates the existing pair for this track, or adds one on the first training
                    // run there.
                    if (item != null)
                    {
                        item.Data = z.Serialize();
                    }
                    else
                    {
                        log.TrainingGhosts.Add(new XmlGameUserConfig.GhostDataPair
                        {
                            Data = z.Serialize(),
                            Track = raceState.GetTrackName()
                        });
                    }

                    State.GetState<c.UserConfigState>().Save();
                }
            }
            else
            {
                // Other race types open on the international tab.
                this.ShowInternational();

                this.LabelRankTitle.SetText(IsTournament
                    ? Localizer.Get("LabelTournament") // tournament
                    : Localizer.Get("LabelQualification"));
            }

            this.LabelRankTitleSub.SetText(raceState.GetTrackName());
        }

        public override void Update()
        {
            base.Update();
            
            if (Input.GetKeyUp(KeyCode.R))
            {
                // The flag is set before the state changes so that RaceStartMenuState already sees it on
                // entry.
                State.GetState<RaceStartMenuState>().SkipToRace = true;
                this.ChangeState<RaceStartMenuState>();
            }
        }

        /// <summary>
        /// Marks the international tab as selected and the national one as not, each marker only if
        /// its canvas has an ImageSelected control, then draws the international list.
        /// </summary>
        protected virtual void ShowInternational()
        {
            var imageLocal = this.CanvasInternational.GetControlById<
                Magic.Gui.Unity.Controls.Image>("ImageSelected");

            if (imageLocal != null)
            {
                imageLocal.Visible = true;
            }

            imageLocal = this.CanvasNational.GetControlById<
                Magic.Gui.Unity.Controls.Image>("ImageSelected");

            if (imageLocal != null)
            {
                imageLocal.Visible = false;
            }

            this.ShowRanking(true);
        }

        /// <summary>
        /// Mirror of ShowInternational for the national tab.
        /// </summary>
        protected virtual void ShowNational()
        {
            var imageLocal = this.CanvasNational.GetControlById<
                Magic.Gui.Unity.Controls.Image>("ImageSelected");

            if (imageLocal != null)
            {
                imageLocal.Visible = true;
            }

            imageLocal = this.CanvasInternational.GetControlById<
                Magic.Gui.Unity.Controls.Image>("ImageSelected");

            if (imageLocal != null)
            {
                imageLocal.Visible = false;
            }

            this.ShowRanking(false);
        }

        /// <summary>
        /// Redraws the list: entries[0] goes into the CanvasRank template and each further entry
        /// into a clone placed one row height past the previous row; a null or empty list leaves
        /// the current rows untouched. highlightIndex picks the row drawn with the highlight
        /// background, and -1 picks none.
        /// </summary>
        protected void ShowRankings(IList<C.Ranking.FriendEntry> entries, int highlightIndex)
        {
            if (entries == null || entries.Count <= 0) { return; }

            // clear row canvases
            foreach (var c in this.rowCanvases) { c.RemoveFromParent(); }
            this.rowCanvases.Clear();

            // Mobile caps the row count at MaxVisibleRanks; the loop below starts at 1 because row
            // 0 is the template.
            var count = DebugLog.GetPlatform() != MagicPlatform.MOBILE
                ? entries.Count
                : System.Math.Min(entries.Count, MaxVisibleRanks);

            var y = this.CanvasRank.GetBottom(); // position-y of the first row

            // draw row canvases
            for (var i = 1; i < count; i++)
            {
                var c = this.CanvasRank.Clone(true) as Magic.Gui.Unity.Controls.Canvas;
                // A clone that is not a Canvas is skipped without advancing y.
                if (c == null) { continue; }

                // Row i ends up at the template's bottom plus i times its height; for example,
                // bottom 100 and height 40 put row 2 at 180.
                y += this.CanvasRank.GetHeight();
                c.SetBottom(y);

                var r = i < entries.Count;
                c.SetEnabled(r);

                if (c.IsEnabled())
                {
                    this.FillRow(c, entries[i], i == highlightIndex);
                }

                // Clones are added beside the template under its parent and recorded so the next
                // call can remove them.
                this.CanvasRank.GetParent().AddChild(c);
                this.rowCanvases.Add(c);
            }

            // draw root canvas
            this.FillRow(this.CanvasRank, entries[0], highlightIndex == 0);
        }

        /// <summary>
        /// Fills one row's controls by id, leaving any control missing from the row as it is; the
        /// background swap needs both ImageBg and ImageBgHl to exist.
        /// </summary>
        private void FillRow(Magic.Gui.Unity.Controls.Control control, C.Ranking.FriendEntry entry, bool highlighted)
        {
            var imageBg = control.GetControlById<Magic.Gui.Unity.Controls.Image>(
                "ImageBg");
            var imeageHl = control.GetControlById<Magic.Gui.Unity.Controls.Image>(
                "ImageBgHl");
            if (imageBg != null && imeageHl != null)
            {
                imageBg.Visible = !highlighted;
                imeageHl.Visible = highlighted;
            }

            var label = control.GetControlById<Magic.Gui.Unity.Controls.Label>(
                "LabelRank");
            if (label != null)
            {
                label.SetText(entry.KY.ToString());
            }

            var image = control.GetControlById<
                Magic.Gui.Unity.Controls.Image>("ImageFlag");
            if (image != null)
            {
                var edition = ConfigApp.Get<XmlAppSectionEditions>()
                    .GetEdition(entry.KV);
                image.SetTexture(this.GetFlagTexture(edition));
            }

            label = control.GetControlById<Magic.Gui.Unity.Controls.Label>(
                "LabelName");
            if (label != null)
            {
                label.SetText(entry.KX);
            }

            label = control.GetControlById<Magic.Gui.Unity.Controls.Label>(
                "LabelPercent");
            // A negative Kx, as in training rows, leaves the percent label unchanged.
            if (label != null && entry.Kx >= 0)
            {
                label.SetText(entry.Kx + "%");
            }

            label = control.GetControlById<Magic.Gui.Unity.Controls.Label>(
                "LabelResult");
            if (label != null)
            {
                // Kv is divided by 1000 and printed with two decimals, so 97500 shows as 97.50 m,
                // or as 97.50 without the unit in tournaments.
                var s = entry.Kv / 1000f;
                label.SetText(s.ToString(!this.IsTournament
                    ? "0.00 m"
                    : "0.00"));
            }
        }

        private Texture2D GetFlagTexture(XmlAppEdition edition)
        {
            // Falls back to the International flag when the edition is not found or its country is
            // UNKNOWN; otherwise the country's enum name forms the texture path.
            string s = "International"; // international
            if (edition != null && edition.Country != Country.UNKNOWN)
            {
                s = edition.Country.ToString();
            }

            return AssetLoader.Load("Gui/Textures/Flag" + s + ".png") as Texture2D;
        }

        private void StartRace(bool replay)
        {
            if (replay)
            {
                var raceState = State.GetState<JumpRaceState>();
                var replayState = State.GetState<ReplayPlaybackState>();
                // Replay data is handed over before the state change so playback has the current
                // round on entry.
                replayState.ReplayData = raceState.GetActiveJumper().GetCurrentRound();
                this.ChangeState<ReplayPlaybackState>();
            }
            else
            {
                // Unlike the R key in Update, restart does not set SkipToRace.
                this.ChangeState<RaceStartMenuState>();
            }
        }

        private void ShowRanking(bool international)
        {
            // The player's row is found by matching KX against the current round's nickname; the
            // first match wins, and no match leaves index at -1 so no row is highlighted.
            var name = State.GetState<JumpRaceState>().GetActiveJumper().GetCurrentRound().Player.Nickname;
            var index = -1;
            var entries = !international ? this.NationalEntries : this.InternationalEntries;

            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].KX == name)
                {
                    index = i;
                    break;
                }
            }
            this.ShowRankings(entries, index);

            // The ranking canvas is refreshed only when no layout pass is already pending.
            if (!this.FindControl().IsLayoutPending())
            {
                this.CanvasRanking.RefreshLayout();
            }
        }
    }
}
