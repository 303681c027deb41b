/*
 * Moves the race game camera from the jumper's state each frame: a blend away from the start
 * camera on the in-run, a smoothed follow offset in flight, an eased move to a landing offset,
 * then a handover to the finish camera or the replay camera. Reset gathers the scene cameras and
 * the jumper's CameraTransform and derives the follow offsets from a fixed anchor, so jumper must
 * be assigned first. blend, flightOffset, landingPosition and previousState carry over between
 * Update calls, so each phase starts from where the last one left the camera.
 */
using B;
using UnityEngine;

namespace SkiJumping
{
    public class JumperCamera
    {
        public JumperCamera()
        {
            // jumper is still null here, so this Reset returns at once; the real setup happens
            // when JumpRaceState calls Reset after assigning the jumper.
            this.Reset();
        }

        public bool IsActive()
        {
            return this.active;
        }

        public void SetActive(bool g)
        {
            // lookAt exists only after a full Reset, so before that only the flag changes.
            this.active = g;
            if (this.lookAt != null)
            {
                this.lookAt.Enabled = this.active;
            }
        }

        public void Refresh()
        {
        }

        public void Reset()
        {
            // A camera with no jumper is left alone.
            if (this.jumper == null)
            {
                return;
            }

            this.gameCamera = GameObject.Find("GameCamera");
            this.cameraTransform = jumper.transform.Find("SkierModel").Find("CameraTransform");
            this.finishCamera = GameObject.Find("FinishCamera");
            this.startCamera = GameObject.Find("StartCamera");
            if (this.gameCamera != null)
            {
                var smoothLookAtRig = gameCamera.GetComponent<SmoothLookAtJumper>();
                // The look-at rig on GameCamera aims at the bck_c bone inside the skier model.
                smoothLookAtRig.Target = jumper.transform.Find("SkierModel").Find("SkierOffset").Find("Skier").Find("RootBone").Find("bck_c");
            }

            if (this.gameCamera == null || this.cameraTransform == null)
            {
                DebugLog.LogError("could not find game camera", null);
            }

            if (this.gameCamera == null || this.cameraTransform == null || this.finishCamera == null || this.startCamera == null)
            {
                // Without all four objects the offsets are not computed and lookAt stays unset.
                return;
            }

            // cameraOffset is the world-space gap from the jumper's CameraTransform to the fixed
            // anchor; localCameraOffset is the same anchor in that transform's local space, used
            // in flight.
            this.cameraOffset = this.cameraAnchor - this.cameraTransform.position;
            this.localCameraOffset = this.cameraTransform.InverseTransformPoint(this.cameraAnchor);
            this.finishCamera.camera.enabled = false;
            this.startCamera.camera.enabled = false;
            this.finishReached = false;
            // An active camera starts exactly at the start camera with blend 0, so the in-run
            // eases out of that view; an inactive one starts fully blended.
            if (this.startCamera && this.IsActive())
            {
                this.gameCamera.transform.position = this.startCamera.transform.position;
                this.gameCamera.transform.rotation = this.startCamera.transform.rotation;
                this.blend = 0f;
            }
            else
            {
                this.blend = 1f;
            }

            this.followToFinish = true;
            Camera[] componentsInChildren = this.gameCamera.GetComponentsInChildren<Camera>();
            foreach (Camera camera in componentsInChildren)
            {
                // Every camera under GameCamera is reset to a 60 degree field of view on each
                // Reset.
                camera.fieldOfView = 60f;
            }

            this.lookAt = this.gameCamera.GetComponent<SmoothLookAtJumper>();
            this.lookAt.Enabled = this.active;
        }

        public void Update()
        {
            // Nothing moves while inactive, without a jumper state, or while the state's ordinal
            // is below 2.
            if (!this.IsActive() || this.jumperState == null || (int)this.jumperState.CurrentState < 2)
            {
                return;
            }

            if (this.cameraTransform == null)
            {
                return;
            }

            Vector3 position = this.cameraTransform.position;
            Vector3 position2;
            Quaternion quaternion = this.gameCamera.transform.rotation;
            switch (this.jumperState.CurrentState)
            {
                case SkiJumperController.SkiJumperState.STARTING:
                case SkiJumperController.SkiJumperState.RUNNING:
                    position = this.cameraTransform.position;
                    // blend grows by 0.5 per second and is clamped, so the camera reaches the
                    // jumper's CameraTransform about 2 seconds after leaving the start camera.
                    position2 = Vector3.Lerp(this.startCamera.transform.position, position, Mathf.Clamp(this.blend, 0f, 1f));
                    this.blend += 0.5f * Time.deltaTime;
                    this.flightOffset = this.cameraOffset;
                    break;
                case SkiJumperController.SkiJumperState.JUMPING:
                    position2 = position;
                    this.flightOffset = this.cameraOffset;
                    // At take-off the camera snaps to the CameraTransform and flightOffset is
                    // reset, ready for smoothing in flight.
                    this.blend = 0f;
                    break;
                case SkiJumperController.SkiJumperState.FLYING:
                    {
                        Vector3 position3 = this.cameraTransform.position;
                        // The look point in jumper space is (0, PhaseBlend*4-4,
                        // (1-FlightProgress)+PhaseBlend*1.6-1.3): at PhaseBlend 0 and
                        // FlightProgress 0 that is (0,-4,-0.3), at 1 and 1 it is (0,0,0.3).
                        float num = this.jumperState.PhaseBlend * 4f - 4f;
                        float num2 = (1f - this.jumperState.FlightProgress) * 1f + this.jumperState.PhaseBlend * 4f * 0.4f - 1.3f;
                        Vector3 vector = new Vector3(0f, num, num2);
                        Vector3 vector2 = this.cameraTransform.TransformDirection(this.localCameraOffset - vector);
                        // Both offset and rotation ease at 2 times deltaTime per frame, roughly a
                        // 2 per second approach rate.
                        this.flightOffset = Vector3.Lerp(this.flightOffset, vector2, 2f * Time.deltaTime);
                        position2 = position3 + this.flightOffset;
                        Vector3 vector3 = this.cameraTransform.TransformPoint(vector);
                        Quaternion b = Quaternion.LookRotation((vector3 - position2).normalized);
                        quaternion = Quaternion.Slerp(this.gameCamera.transform.rotation, b, 2f * Time.deltaTime);
                        break;
                    }

                case SkiJumperController.SkiJumperState.LANDING:
                case SkiJumperController.SkiJumperState.LANDING_DONE:
                    // Arriving with a previous state ordinal below 6 restarts blend at 0 for the
                    // landing move.
                    if ((int)this.previousState < 6)
                    {
                        this.blend = 0f;
                    }

                    position = this.cameraTransform.position;
                    position2 = position + this.flightOffset;
                    Vector3 vector4 = position + this.cameraOffset;
                    Vector3 vector5 = position + this.cameraOffset + this.landingOffset;
                    // The first lerp runs at double rate, reaching the plain offset at blend 0.5
                    // (about 2 s at 0.25 per second); the second adds landingOffset fully at blend
                    // 1 (about 4 s).
                    position2 = Vector3.Lerp(position2, vector4, this.blend * 2f);
                    position2 = Vector3.Lerp(position2, vector5, this.blend);
                    this.blend += 0.25f * Time.deltaTime;
                    this.landingPosition = position2;
                    break;
                case SkiJumperController.SkiJumperState.FINISH:
                case SkiJumperController.SkiJumperState.DONE:
                case SkiJumperController.SkiJumperState.CRASH:
                    // This block runs once per run: control passes to the replay camera if one
                    // exists, and a game camera over 250 units from the finish camera jumps
                    // straight to it.
                    if (!this.finishReached)
                    {
                        this.finishReached = true;
                        JumpRaceState state = State.GetState<JumpRaceState>();
                        if (state.GetReplayCamera())
                        {
                            state.GetCameraController().SetActive(false);
                            state.GetReplayCamera().Enabled = true;
                        }

                        float num3 = Vector3.Distance(this.gameCamera.transform.position, this.finishCamera.transform.position);
                        if (num3 > 250f)
                        {
                            this.followToFinish = false;
                        }

                        this.blend = 0f;
                    }

                    if (this.jumperState.AssistedJump)
                    {
                        if (this.followToFinish && this.jumperState.Skiers.Length > 0)
                        {
                            if ((int)this.previousState < 11)
                            {
                                // From a previous state ordinal below 11 the first skier's
                                // rigidbody switches to interpolation, smoothing the followed
                                // position.
                                this.jumperState.Skiers[0].rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                            }

                            Vector3 vector6 = this.jumperState.Skiers[0].transform.position + this.cameraOffset;
                            // landingPosition chases the skier at 6 times deltaTime, and blend
                            // rising 0.15 per second draws the camera onto the finish camera in
                            // about 6.7 seconds.
                            this.landingPosition = Vector3.Lerp(this.landingPosition, vector6, 6f * Time.deltaTime);
                            position2 = Vector3.Lerp(this.landingPosition, this.finishCamera.transform.position, this.blend);
                            this.blend += 0.15f * Time.deltaTime;
                        }
                        else
                        {
                            position2 = this.finishCamera.transform.position;
                        }
                    }
                    else
                    {
                        if ((int)this.previousState < 8)
                        {
                            // Entering from an ordinal below 8 starts blend at -1.2; the position
                            // here is the finish camera's.
                            this.blend = -1.2f;
                        }

                        this.blend += 0.25f * Time.deltaTime;
                        position2 = this.finishCamera.transform.position;
                    }

                    break;
                default:
                    // Any state not handled above keeps the plain follow offset from the
                    // CameraTransform.
                    position2 = this.cameraTransform.position + this.cameraOffset;
                    break;
            }

            // Stored after the switch so the next frame can tell a state change from a repeat.
            this.previousState = this.jumperState.CurrentState;
            this.gameCamera.transform.position = position2;
            this.gameCamera.transform.rotation = quaternion;
        }


        /// <summary>
        /// These names match the literals in Update: 6 for finish follow, 1 for flight depth, 2 for
        /// flight easing, 4 for flight height.
        /// </summary>
        private const float FinishFollowSpeed = 6f;
        private const float FlightDepthScale = 1f;
        private const float FlightLerpSpeed = 2f;
        private const float FlightHeightScale = 4f;

        public GameObject jumper;

        public SkiJumperController jumperState;

        private float blend;

        private Vector3 flightOffset;

        private Vector3 landingPosition;

        private Vector3 localCameraOffset;

        private Vector3 cameraOffset;

        private bool finishReached;

        private GameObject finishCamera;

        private GameObject gameCamera;

        private Transform cameraTransform;

        private SkiJumperController.SkiJumperState previousState;

        private SmoothLookAtJumper lookAt;

        private GameObject startCamera;

        /// <summary>
        /// Extra world-space displacement added at landing, blended in by the second landing lerp.
        /// </summary>
        private Vector3 landingOffset = new Vector3(1.75f, -1f, 0.75f);

        private bool active = true;

        private bool followToFinish = true;

        /// <summary>
        /// Fixed world-space point from which Reset derives both follow offsets.
        /// </summary>
        private Vector3 cameraAnchor = new Vector3(0f, 2.079029f, -2.796819f);
    }
}
