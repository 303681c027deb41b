/*
 * Modal check of whether a track's qualifier competition is active. On enable, it reuses the last
 * server answer when the qualifier start is still ahead and less local time has passed than was
 * then remaining. Otherwise it sends a TrackActivationCommand through the command dialog. When
 * that dialog closes, returned activation data is stored in the user config together with the
 * server date and local time, and a result message is shown. Closing the message closes the menu.
 * Result starts as RESULT_CANCEL.
 */
using System;
using B;
using UnityEngine;
using b;

namespace SkiJumping
{
    public class TrackActivationMenu : State
    {
        public enum ActivationResult
        {
            RESULT_TRACK_ACTIVE,
            RESULT_TRACK_INACTIVE,
            RESULT_UPDATE_FAILED,
            RESULT_CANCEL
        }

        public string TrackName;

        public DateTime ActivationDate;

        /// <summary>
        /// Local DebugLog.GetTime value at the last server answer; 0 forces a new request.
        /// </summary>
        public double LastServerTime;

        public ActivationResult Result;

        public override void OnChildClosed(ControlNode aChild)
        {
            base.OnChildClosed(aChild);
            C.MessageDialog messageDialog = aChild as C.MessageDialog;
            if (messageDialog != null)
            {
                // Closing any message dialog ends the menu.
                Close();
                return;
            }
            C.CommandDialog commandDialog = aChild as C.CommandDialog;
            if (commandDialog != null)
            {
                if (commandDialog.HasFailed())
                {
                    Result = ActivationResult.RESULT_UPDATE_FAILED;
                    Close();
                    return;
                }
                C.TrackActivationCommand command = commandDialog.GetCommand<C.TrackActivationCommand>();
                if (command != null)
                {
                    if (command.KR != null)
                    {
                        GetState<c.UserConfigState>().GetConfig().TrackActivation.Encoded = command.KR;
                        GetState<c.UserConfigState>().GetConfig().TrackActivation.UpdateXml();
                        GetState<c.UserConfigState>().Save();
                        ActivationDate = command.Kq;
                        LastServerTime = command.Kr;
                    }
                    // The server date just returned is used with zero elapsed time. If no new
                    // activation data came back, the qualifier lookup uses the data already
                    // stored.
                    ShowResult(command.Kq, 0.0);
                }
            }
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            IsModal = true;
            Result = ActivationResult.RESULT_CANCEL;
            if (LastServerTime > 0.0)
            {
                XmlTrackActivatorEntry xmlTrackActivatorEntry = FindQualifierEntry();
                if (xmlTrackActivatorEntry != null)
                {
                    // Whole seconds from the cached server date to the qualifier's local start.
                    // For example, a start at 10:30:00.9 and a server date of 10:00:00 give 1800.
                    double num = (int)xmlTrackActivatorEntry.LocalStartDate.Subtract(ActivationDate).TotalSeconds;
                    DebugLog.LogWarning(LogCat.TRACKACTIVATION, string.Empty + num + " seconds until the track gets activated");
                    if (num > 0.0)
                    {
                        DebugLog.LogWarning(LogCat.TRACKACTIVATION, "track is still not active");
                        double num2 = DebugLog.GetTime() - LastServerTime;
                        DebugLog.LogWarning(LogCat.TRACKACTIVATION, "it has been " + num2 + " seconds since the last getCompetitionCalendar");
                        // With 1800 s remaining and 600 s passed locally, the result is shown with
                        // 600 s elapsed, so the message reflects 1200 s. Once the elapsed time
                        // exceeds the remainder, the server is asked again.
                        if (num2 <= num)
                        {
                            DebugLog.LogWarning(LogCat.TRACKACTIVATION, "show result directly");
                            ShowResult(ActivationDate, num2);
                            return;
                        }
                    }
                }
            }
            string aTrackId = GetState<C.AccountState>().Edition.Id;
            GetState<C.CommandDialog>().AddCommand(new C.TrackActivationCommand(null, aTrackId));
            string text = Localizer.Get("StateGameMenuActivateTracks.Text.ActivatingTrack");
            text = text.Replace("[track]", Localizer.Get(TrackName));
            GetState<C.CommandDialog>().ProgressText = text;
            AddChild<C.CommandDialog>();
        }

        private XmlTrackActivatorEntry FindQualifierEntry()
        {
            // Returns the first qualifier entry whose TrackId equals the index for TrackName, or
            // null if there is none.
            XmlTrackActivatorEntry[] tracks = GetState<c.UserConfigState>().GetConfig().TrackActivation.GetDecoded().Tracks;
            int num = GetState<C.AccountState>().GetTrackIndex(TrackName);
            for (int i = 0; i < tracks.Length; i++)
            {
                XmlTrackActivatorEntry xmlTrackActivatorEntry = tracks[i];
                if (xmlTrackActivatorEntry.TrackId == num && xmlTrackActivatorEntry.IsQualifier)
                {
                    return xmlTrackActivatorEntry;
                }
            }
            return null;
        }

        private void ShowResult(DateTime serverTime, double elapsedSeconds)
        {
            bool flag = false;
            // Without a qualifier entry, the message says there is no competition and Result
            // becomes inactive.
            DateTime dateTime = DateTime.Now;
            bool flag2 = false;
            XmlTrackActivatorEntry xmlTrackActivatorEntry = FindQualifierEntry();
            if (xmlTrackActivatorEntry != null)
            {
                flag2 = true;
                flag = xmlTrackActivatorEntry.IsEnabled;
                dateTime = xmlTrackActivatorEntry.LocalStartDate;
            }
            string text = "StateGameMenuActivateTracks.Text";
            string text2 = Localizer.Get(text + (flag2 ? ((!flag) ? ".ResultDisabled" : ".ResultEnabled") : ".ResultNoCompetition"));
            string text3 = Localizer.Get(TrackName);
            text2 = text2.Replace("[track]", text3);
            if (flag2 && !flag)
            {
                // Time remaining is the start time minus the server time minus the local seconds
                // elapsed since that server answer.
                TimeSpan timeSpan = dateTime.Subtract(serverTime).Subtract(TimeSpan.FromSeconds(elapsedSeconds));
                DebugLog.LogWarning(LogCat.TRACKACTIVATION, "diff from server: " + timeSpan.TotalSeconds);
                string text4;
                // A negative remainder, where the start has passed but the entry is not enabled,
                // uses the ".Later" text.
                if (timeSpan.TotalSeconds < 0.0)
                {
                    text4 = Localizer.Get(text + ".Later");
                }
                else
                {
                    // Hours are truncated. 13.5 h gives 13 and ".Later"; 5.9 h gives "5" hours.
                    // Under one hour, minutes are rounded up with a minimum of 1: 18.2 min gives
                    // 19, and 10 s gives 1.
                    int hours = (int)timeSpan.TotalHours;
                    text4 = Localizer.Get(text + ((hours > 12) ? ".Later" : ".Time"));
                    if (hours <= 12)
                    {
                        if (hours > 0)
                        {
                            text4 = text4.Replace("[time]", hours.ToString());
                            text4 = text4.Replace("[unit]", Localizer.Get(text + ".Hours"));
                        }
                        else
                        {
                            int minutes = (int)MathHelper.Ceiling((float)timeSpan.TotalMinutes);
                            minutes = MathHelper.Max(minutes, 1);
                            text4 = text4.Replace("[time]", minutes.ToString());
                            text4 = text4.Replace("[unit]", Localizer.Get(text + ".Minutes"));
                        }
                    }
                }
                text2 = text2 + " " + text4;
            }
            AddChild<C.MessageDialog>();
            GetState<C.MessageDialog>().Text.SetText(text2);
            // Active only when a qualifier entry exists and is enabled.
            Result = ((!flag) ? ActivationResult.RESULT_TRACK_INACTIVE : ActivationResult.RESULT_TRACK_ACTIVE);
        }
    }
}
