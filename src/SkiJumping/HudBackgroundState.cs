/*
 * Shows a HUD background texture in the top-right corner of the screen while the track is not
 * ready, and treats taps on that corner as requests for a hint. Update fetches the race state on
 * first use and scales the texture from a 960x640 reference size. The texture is hidden once the
 * track is ready, when a hint is added and when the state is disabled. It is shown again when the
 * state is enabled and after a RacePausedState child closes.
 */
namespace SkiJumping {
    using Race.Base;
    using UnityEngine;

    public class HudBackgroundState : SkiJumpScreen {
        private GUITexture hudBackground;

        private JumpRaceState raceState;

        /// <summary>
        /// Once the track is ready no hint is added. After the base class adds one, the background
        /// is hidden so it does not cover it.
        /// </summary>
        protected override void AddHintIfNeeded() {
            if (raceState.IsTrackReady()) {
                return;
            }

            base.AddHintIfNeeded();
            if (hudBackground) {
                hudBackground.enabled = false;
            }
        }

        public override void OnChildClosed(ControlNode child) {
            base.OnChildClosed(child);
            if (child is RacePausedState && (bool)hudBackground) {
                hudBackground.enabled = true;
            }
        }

        public override void OnDisable2() {
            if ((bool)hudBackground) {
                hudBackground.enabled = false;
            }

            base.OnDisable2();
        }

        public override void OnEnable2() {
            base.OnEnable2();
            hudBackground = GameObject.Find("HudBackground").GetComponent<GUITexture>();
            if ((bool)hudBackground) {
                hudBackground.enabled = true;
            }
        }

        public override void Update() {
            base.Update();
            if (raceState == null) {
                raceState = State.GetState<JumpRaceState>();
            }

            if (raceState.IsTrackReady()) {
                hudBackground.enabled = false;
                return;
            }

            // Button size scales with the screen. On a 1920x1280 screen it is 78*1920/960 = 156 by
            // 64*1280/640 = 128 pixels.
            float buttonWidth = 78f * (float)Screen.width / 960f;
            float buttonHeight = 64f * (float)Screen.height / 640f;
            if (Input.GetMouseButtonDown(0) && !raceState.IsGamePaused()) {
                Vector3 mousePosition = Input.mousePosition;
                // Unity's mouse y grows upward, so this tests for a click in the top-right corner;
                // clicks while paused are ignored.
                if (mousePosition.x >= (float)Screen.width - buttonWidth && Input.mousePosition.y >= (float)Screen.height - buttonHeight) {
                    AddHintIfNeeded();
                }
            }

            if (hudBackground.pixelInset.width != buttonWidth || hudBackground.pixelInset.height != buttonHeight) {
                // The negated size is used as the x and y offsets, so the texture extends left of
                // and below its anchor. It is reassigned only when the size has changed.
                hudBackground.pixelInset = new Rect(0f - buttonWidth, 0f - buttonHeight, buttonWidth, buttonHeight);
            }
        }

    }

}
