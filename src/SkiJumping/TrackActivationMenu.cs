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

        public double LastServerTime;

        public ActivationResult Result;

        public override void OnChildClosed(ControlNode aChild)
        {
            base.OnChildClosed(aChild);
            C.MessageDialog messageDialog = aChild as C.MessageDialog;
            if (messageDialog != null)
            {
                J();
                return;
            }
            C.CommandDialog commandDialog = aChild as C.CommandDialog;
            if (commandDialog != null)
            {
                if (commandDialog.e())
                {
                    Result = ActivationResult.RESULT_UPDATE_FAILED;
                    J();
                    return;
                }
                C.TrackActivationCommand command = commandDialog.GetCommand<C.TrackActivationCommand>();
                if (command != null)
                {
                    if (command.KR != null)
                    {
                        GetState<c.UserConfigState>().B().TrackActivation.Encoded = command.KR;
                        GetState<c.UserConfigState>().B().TrackActivation.UpdateXml();
                        GetState<c.UserConfigState>().F();
                        ActivationDate = command.Kq;
                        LastServerTime = command.Kr;
                    }
                    ShowResult(command.Kq, 0.0);
                }
            }
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            GS = true;
            Result = ActivationResult.RESULT_CANCEL;
            if (LastServerTime > 0.0)
            {
                XmlTrackActivatorEntry xmlTrackActivatorEntry = FindQualifierEntry();
                if (xmlTrackActivatorEntry != null)
                {
                    double num = (int)xmlTrackActivatorEntry.LocalStartDate.Subtract(ActivationDate).TotalSeconds;
                    DebugLog.A(LogCat.TRACKACTIVATION, string.Empty + num + " seconds until the track gets activated");
                    if (num > 0.0)
                    {
                        DebugLog.A(LogCat.TRACKACTIVATION, "track is still not active");
                        double num2 = DebugLog.E() - LastServerTime;
                        DebugLog.A(LogCat.TRACKACTIVATION, "it has been " + num2 + " seconds since the last getCompetitionCalendar");
                        if (num2 <= num)
                        {
                            DebugLog.A(LogCat.TRACKACTIVATION, "show result directly");
                            ShowResult(ActivationDate, num2);
                            return;
                        }
                    }
                }
            }
            string aTrackId = GetState<C.AccountState>().Kf.Id;
            GetState<C.CommandDialog>().A(new C.TrackActivationCommand(null, aTrackId));
            string text = Localizer.a("StateGameMenuActivateTracks.Text.ActivatingTrack");
            text = text.Replace("[track]", Localizer.a(TrackName));
            GetState<C.CommandDialog>().Ly = text;
            AddChild<C.CommandDialog>();
        }

        private XmlTrackActivatorEntry FindQualifierEntry()
        {
            XmlTrackActivatorEntry[] tracks = GetState<c.UserConfigState>().B().TrackActivation.GetDecoded().Tracks;
            int num = GetState<C.AccountState>().B(TrackName);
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
            string text2 = Localizer.a(text + (flag2 ? ((!flag) ? ".ResultDisabled" : ".ResultEnabled") : ".ResultNoCompetition"));
            string text3 = Localizer.a(TrackName);
            text2 = text2.Replace("[track]", text3);
            if (flag2 && !flag)
            {
                TimeSpan timeSpan = dateTime.Subtract(serverTime).Subtract(TimeSpan.FromSeconds(elapsedSeconds));
                DebugLog.A(LogCat.TRACKACTIVATION, "diff from server: " + timeSpan.TotalSeconds);
                string text4;
                if (timeSpan.TotalSeconds < 0.0)
                {
                    text4 = Localizer.a(text + ".Later");
                }
                else
                {
                    int hours = (int)timeSpan.TotalHours;
                    text4 = Localizer.a(text + ((hours > 12) ? ".Later" : ".Time"));
                    if (hours <= 12)
                    {
                        if (hours > 0)
                        {
                            text4 = text4.Replace("[time]", hours.ToString());
                            text4 = text4.Replace("[unit]", Localizer.a(text + ".Hours"));
                        }
                        else
                        {
                            int minutes = (int)MathHelper.C((float)timeSpan.TotalMinutes);
                            minutes = MathHelper.A(minutes, 1);
                            text4 = text4.Replace("[time]", minutes.ToString());
                            text4 = text4.Replace("[unit]", Localizer.a(text + ".Minutes"));
                        }
                    }
                }
                text2 = text2 + " " + text4;
            }
            AddChild<C.MessageDialog>();
            GetState<C.MessageDialog>().Text.A(text2);
            Result = ((!flag) ? ActivationResult.RESULT_TRACK_INACTIVE : ActivationResult.RESULT_TRACK_ACTIVE);
        }
    }
}
