/*
 * Modal code-entry dialog. An empty or unmatched code shows a failure message and the menu stays
 * open. A matching code is stored on the game user config and a success message is shown; the menu
 * closes once that message is dismissed.
 */
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using B;

namespace SkiJumping
{
    public class RedeemCodeMenu : State
    {
        public Button ButtonBack;

        public Button ButtonRedeem;

        public TextInput TextInputCode;

        /// <summary>
        /// Records on disable whether a close-after-message was still waiting when the menu went
        /// away.
        /// </summary>
        public bool wasCallbackPending;

        private Action onMessageClosed;

        public override void OnChildClosed(ControlNode aChild)
        {
            base.OnChildClosed(aChild);
            if (aChild is C.MessageDialog && onMessageClosed != null)
            {
                // The callback is set only after a successful redeem, so closing a failure message
                // leaves the menu open.
                onMessageClosed();
            }
        }

        public override void OnDisable2()
        {
            wasCallbackPending = onMessageClosed != null;
            onMessageClosed = null;
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            onMessageClosed = null;
            ApplyLayout((JumpSettings)GuiReader.Read("StateGameMenuCode"));
            IsModal = true;
            ButtonRedeem.OnClick = OnRedeemClicked;
            ButtonBack.OnClick = OnBackClicked;
        }

        public bool IsValidCode(string aCode)
        {
            // The match is exact and case-sensitive against three fixed values.
            return aCode.Equals("ABC") || aCode.Equals("DEF") || aCode.Equals("GHI");
        }

        private void RedeemCode()
        {
            string text = TextInputCode.GetText();
            if (string.IsNullOrEmpty(text) || !IsValidCode(text))
            {
                AddChild<C.MessageDialog>();
                GetState<C.MessageDialog>().Text.SetText(Localizer.Get("StateGameMenuCode.Message.Failed"));
                return;
            }
            XmlGameUserConfig xmlGameUserConfig = GetState<c.UserConfigState>().GetConfig() as XmlGameUserConfig;
            xmlGameUserConfig.BrireRoCode = text;
            AddChild<C.MessageDialog>();
            GetState<C.MessageDialog>().Text.SetText(Localizer.Get("StateGameMenuCode.Message.Success"));
            // Set after the dialog is opened, so it takes effect when that success message closes.
            onMessageClosed = Close;
        }

        private void OnRedeemClicked(Button button)
        {
            RedeemCode();
        }

        private void OnBackClicked(Button button)
        {
            Close();
        }
    }
}
