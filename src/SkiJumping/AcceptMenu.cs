/*
 * Acceptance screen: the accept button toggles the inherited Next button and a check image
 * together, and the image starts hidden.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using B;
using UnityEngine;

namespace SkiJumping
{
    public class AcceptMenu : c.SimpleMenuState
    {
        public Button ButtonAccept;

        public Image ImageAccepted;

        public override void OnEnable2()
        {
            base.OnEnable2();
            ImageAccepted.Visible = false;
            ButtonAccept.OnClick = ToggleAccepted;
        }

        private void ToggleAccepted(Button button)
        {
            Image imageAccepted = ImageAccepted;
            // The image is made visible exactly when Next becomes enabled, so the two always
            // switch together.
            bool flag = !ButtonNext.IsEnabled();
            ButtonNext.SetEnabled(flag);
            imageAccepted.Visible = flag;
        }
    }
}
