/*
 * Customize panel that slides in and out and lets a slider change the dress colour through
 * ModeGameMenu. Each frame, UpdatePanel applies slider changes, closes an open panel on a key
 * press outside it, and advances the slide. RunAfterAppearanceSave uploads the profile settings
 * when they are marked unsaved. OnChildClosed then marks them saved on success and runs the
 * deferred callback.
 */
using System;
using B;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace SkiJumping
{
    public class DressCustomizeMenu : c.CustomizeMenuState
    {
        private const float ToggleDuration = 0.25f;

        public Button ButtonToggleCustomize;

        public Canvas CanvasToggleCustomize;

        public Canvas CanvasToggleCustomizeLeft;

        public Slider SliderDressColor;

        /// <summary>
        /// null means no slide is running; true means opening and false means closing.
        /// </summary>
        private bool? slideOpening;

        /// <summary>
        /// 0 means fully closed and 1 means fully open.
        /// </summary>
        private float slidePosition;

        private Action onSaveComplete;

        private float dressColor;

        private int suit;

        protected override void RunAfterAppearanceSave(Action aOnComplete)
        {
            XmlProfile profile = State.GetState<C.ProfileState>().GetProfile();
            if (!profile.IsDefaultProfile)
            {
                bool? onlineSaved = profile.Settings.OnlineSaved;
                // Uploads only when OnlineSaved is explicitly false. When it is null or true, the
                // base continues directly.
                if (!(onlineSaved.GetValueOrDefault()) && onlineSaved.HasValue)
                {
                    onSaveComplete = aOnComplete;
                    State.GetState<C.CommandDialog>().AddCommand(new C.AppearanceSaveCommand(Property.APPEARANCE, profile.Settings.ToString()));
                    State.GetState<C.CommandDialog>().Silent = true;
                    AddChild<C.CommandDialog>();
                    return;
                }
            }
            base.RunAfterAppearanceSave(aOnComplete);
        }

        public override void OnChildClosed(ControlNode aChild)
        {
            C.CommandDialog commandDialog = aChild as C.CommandDialog;
            if (commandDialog != null)
            {
                if (!commandDialog.HasFailed() && commandDialog.GetCommand<C.AppearanceSaveCommand>() != null)
                {
                    State.GetState<C.ProfileState>().GetProfile().Settings.OnlineSaved = true;
                }
                // The callback runs whether or not the save succeeded, and it is cleared so it
                // fires only once.
                if (onSaveComplete != null)
                {
                    onSaveComplete();
                    onSaveComplete = null;
                }
            }
            base.OnChildClosed(aChild);
        }

        public override void OnEvent(object lObject, ref bool lHandled)
        {
            C.DressChangedEvent dressChangedEvent = lObject as C.DressChangedEvent;
            if (dressChangedEvent != null && dressChangedEvent.ChangedProperty == Property.APPEARANCE)
            {
                State.GetState<ModeGameMenu>().RefreshDressFromSettings();
            }
            base.OnEvent(lObject, ref lHandled);
        }

        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            ButtonToggleCustomize.OnClick = OnToggleClicked;
            FindControl().PerformLayout();
            ((Control)(object)FindControl()).OnLayout = OnPanelChanged;
            State.GetState<ModeGameMenu>().RefreshDressFromSettings();
            slidePosition = 0f;
            UpdateSlide(true);
        }

        public override void UpdatePanel()
        {
            if (FindControl() != null)
            {
                // ApplyDressStyle runs only when the slider moved. SetColorAndSuit also updates
                // dressColor, so values applied from outside are not echoed back.
                if (dressColor != SliderDressColor.Value)
                {
                    dressColor = SliderDressColor.Value;
                    State.GetState<ModeGameMenu>().ApplyDressStyle(dressColor, suit);
                }
                bool? flag = slideOpening;
                // Applies while the panel is opening or fully open. Any key or mouse button
                // pressed while the pointer is outside the panel reverses or closes it.
                if (!(!flag.GetValueOrDefault()) && flag.HasValue || slidePosition == 1f)
                {
                    if (Input.anyKey && !CanvasToggleCustomize.IsMouseOver())
                    {
                        ToggleCustomize();
                    }
                }
                UpdateSlide(false);
            }
            base.UpdatePanel();
        }

        public void SetColorAndSuit(float aDressColor, int aSuit)
        {
            dressColor = aDressColor;
            if (SliderDressColor != null)
            {
                SliderDressColor.Value = aDressColor;
            }
            suit = aSuit;
        }

        private void ToggleCustomize()
        {
            // With no slide running, a panel at 0 opens and a panel at 1 closes. During a slide,
            // the direction is reversed.
            slideOpening = ((!slideOpening.HasValue) ? new bool?(slidePosition == 0f) : (slideOpening.HasValue ? new bool?(!slideOpening.Value) : default(bool?)));
            CanvasToggleCustomizeLeft.Visible = true;
        }

        private void UpdateSlide(bool aImmediate)
        {
            if (!slideOpening.HasValue && !aImmediate)
            {
                return;
            }
            if (!aImmediate)
            {
                // The position moves by deltaTime / 0.25 each frame, so a full slide takes 0.25 s;
                // at 60 fps that is about 0.067 per frame.
                slidePosition = Mathf.Clamp01(slidePosition + Time.deltaTime / ToggleDuration * (float)((!slideOpening.Value) ? (-1) : 1));
            }
            // The slide ends as soon as the position reaches 0 or 1.
            if (slideOpening.HasValue && (!(slidePosition > 0f) || !(slidePosition < 1f)))
            {
                slideOpening = null;
            }
            // X moves from -(canvas width - button width) when closed, which leaves the button
            // showing, to 0 when open. For example, a 300-wide canvas with a 40-wide button sits
            // at x -260 at 0 and at -130 at 0.5. X is set only when the canvas has an explicit
            // width.
            float num = (0f - CanvasToggleCustomize.GetRect().width) + ButtonToggleCustomize.GetRect().width;
            float num2 = 0f;
            if (CanvasToggleCustomize.GetWidth().HasValue)
            {
                CanvasToggleCustomize.SetX(num * (1f - slidePosition) + num2 * slidePosition);
            }
            CanvasToggleCustomizeLeft.Visible = !(slidePosition == 0f);
        }

        private void OnToggleClicked(Button button)
        {
            ToggleCustomize();
        }

        private void OnPanelChanged()
        {
            UpdateSlide(true);
        }
    }
}
