/*
 * Turns keyboard, mouse, touch and accelerometer readings into three control values for a ski
 * jumper: a button and two flight axes. It then records those values into an input recorder.
 * Update reads touch on iOS and Android and keyboard and mouse elsewhere. It records every channel
 * on its first call and afterwards only the channels that changed since the previous frame. Flight
 * axes are refreshed only while the jumper is FLYING. On touch devices they come from device tilt
 * or a dragged finger, are scaled by sensitivity and clamped to -1..1, and can be averaged over
 * the last five frames.
 */
using System;
using System.Xml;
using UnityEngine;

namespace SkiJumping
{
  public class JumperInput
  {
    /// <summary>
    /// Values index the controls and lastControls arrays and are the channel numbers passed to
    /// RecordEvent; QUANTITY equals the arrays' length of three.
    /// </summary>
    public enum Controls
    {
      BUTTON,

      AXIS_H,

      AXIS_V,

      QUANTITY
    }

    private const int SmoothingFrames = 5;

    public const string TiltSensitivity = "TiltSensitivity";

    public bool invertVertical;

    public float touchDeadZone;

    public bool isTouching;

    private Rect buttonRect;

    private bool initialized;

    private SkiJumperController jumper;

    /// <summary>
    /// State seen by the previous Update, compared with the current state to catch the frame the
    /// jumper enters flight.
    /// </summary>
    private SkiJumperController.SkiJumperState lastState;

    /// <summary>
    /// Next write slot in the two history ring buffers, cycling 0..4.
    /// </summary>
    private int smoothingIndex;

    /// <summary>
    /// Set only in the non-tilt layout; divides normalised drag distances in ReadTouchSteering.
    /// </summary>
    private float touchScale;

    private Rect steerRect;

    /// <summary>
    /// Accelerometer z captured as flight begins, so vertical tilt is measured relative to how the
    /// device was held then.
    /// </summary>
    private float tiltReferenceZ;

    public bool mouseButtonEnabled = true;

    public Vector2 touchStartPosition = Vector2.zero;

    public Vector2 touchPosition = Vector2.zero;

    /// <summary>
    /// Finger ids currently holding the button and steering areas, or -1 when none.
    /// </summary>
    private int buttonFingerId = -1;

    private int steerFingerId = -1;

    private float[] controls = new float[3];

    private float[] lastControls = new float[3];

    private float sensitivity = 1f;

    private bool smoothInput = true;

    private float[] horizontalHistory = new float[5];

    private float[] verticalHistory = new float[5];

    private bool useTilt = true;

    private float touchRange = 100f;

    public JumperInput(SkiJumperController jumper)
    {
      this.jumper = jumper;
      this.InitTouchAreas();
      this.LoadSensitivity();
    }

    public float Sensitivity
    {
      get
      {
        return this.sensitivity;
      }
      set
      {
        this.sensitivity = value;
      }
    }

    public void LoadSensitivity()
    {
      // Falls back to 1 when the profile stores no value under the TiltSensitivity key.
      XmlDictionary settings = State.GetState<C.ProfileState>().GetProfile().Controls;
      string value;
      if (settings.TryGetValue("TiltSensitivity", out value))
      {
        this.Sensitivity = float.Parse(value);
        return;
      }
      this.Sensitivity = 1f;
    }

    public void Update(C.InputRecorder keyEvents, int frame)
    {
      if (keyEvents == null)
      {
        return;
      }
      if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
      {
        this.ReadTouchInput();
      }
      else
      {
        this.ReadKeyboardInput();
      }
      // The first call gives the recording a starting value for every channel; later calls record
      // only exact float changes.
      if (!this.initialized)
      {
        this.initialized = true;
        for (int i = 0; i < 3; i++)
        {
          keyEvents.RecordEvent(frame, i, this.controls[i]);
        }
      }
      else
      {
        for (int k = 0; k < 3; k++)
        {
          if (this.controls[k] != this.lastControls[k])
          {
            keyEvents.RecordEvent(frame, k, this.controls[k]);
          }
        }
      }
      // lastState is stored after input is read, so on the next frame ReadTouchInput still sees
      // the state from before.
      this.controls.CopyTo(this.lastControls, 0);
      this.lastState = this.jumper.CurrentState;
    }

    protected void ReadKeyboardInput()
    {
      bool pressed = !this.mouseButtonEnabled ? Input.GetKey(KeyCode.Space) : (Input.GetKey(KeyCode.Space) || Input.GetMouseButton(0));
      this.controls[0] = (!pressed ? 0f : 1f);
      // Outside flight the axis channels keep their last values instead of being cleared.
      if (this.jumper.CurrentState == SkiJumperController.SkiJumperState.FLYING)
      {
        float mouseX = Input.GetAxis("Mouse X");
        float mouseY = Input.GetAxis("Mouse Y");
        if (this.invertVertical)
        {
          mouseY *= -1f;
        }
        this.controls[1] = mouseX * this.sensitivity;
        this.controls[2] = mouseY * this.sensitivity;
      }
    }

    protected void ReadTouchInput()
    {
      bool flying = this.jumper.CurrentState == SkiJumperController.SkiJumperState.FLYING;
      // Relies on enum order: true only on the frame the state has advanced into FLYING.
      if (flying && this.lastState < this.jumper.CurrentState)
      {
        this.tiltReferenceZ = Input.acceleration.z;
      }
      float vertical = 0f;
      float horizontal = 0f;
      float button = 0f;
      if (this.useTilt)
      {
        this.ReadTilt(ref vertical, ref horizontal);
      }
      int touchIndex;
      for (touchIndex = 0; touchIndex < Input.touchCount; touchIndex++)
      {
        Touch touch = Input.GetTouch(touchIndex);
        Vector2 position = touch.position;
        int fingerId = touch.fingerId;
        // Ended or cancelled fingers fall to the else branches, which release whichever area they
        // held, checking steering first.
        if (touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended)
        {
          // A finger claims the button by starting inside buttonRect and keeps it while touching,
          // even after sliding out.
          if ((touch.phase == TouchPhase.Began && this.buttonRect.Contains(position)) || fingerId == this.buttonFingerId)
          {
            this.buttonFingerId = touch.fingerId;
          }
          if (!this.useTilt)
          {
            if ((touch.phase == TouchPhase.Began && this.steerRect.Contains(position)) || fingerId == this.steerFingerId)
            {
              this.steerFingerId = fingerId;
              this.ReadTouchSteering(touch, ref vertical, ref horizontal);
            }
          }
        }
        else if (fingerId == this.steerFingerId)
        {
          this.steerFingerId = -1;
          this.isTouching = false;
          this.touchStartPosition = Vector2.zero;
        }
        else if (fingerId == this.buttonFingerId)
        {
          this.buttonFingerId = -1;
        }
      }
      if (this.buttonFingerId != -1)
      {
        button = 1f;
      }
      this.controls[0] = button;
      if (flying)
      {
        if (!this.smoothInput)
        {
          this.controls[2] = vertical;
          this.controls[1] = horizontal;
        }
        else
        {
          // Moving average over the last five frames: starting from zeroed buffers, a constant
          // input of 1 reads 0.2, 0.4 and so on, reaching 1 on the fifth frame.
          this.verticalHistory[this.smoothingIndex] = vertical;
          this.horizontalHistory[this.smoothingIndex] = horizontal;
          this.smoothingIndex++;
          if (this.smoothingIndex >= 5)
          {
            this.smoothingIndex = 0;
          }
          float verticalSum = 0f;
          float horizontalSum = 0f;
          for (int k = 0; k < 5; k++)
          {
            verticalSum += this.verticalHistory[k];
            horizontalSum += this.horizontalHistory[k];
          }
          this.controls[2] = verticalSum / 5f;
          this.controls[1] = horizontalSum / 5f;
        }
      }
    }

    private void InitTouchAreas()
    {
      // Touch y grows upward, so the areas cover the lower 80% of the screen. With tilt the button
      // spans the full width; otherwise the left half steers and the right half is the button.
      float areaHeight = (float)Screen.height * 0.8f;
      if (this.useTilt)
      {
        this.steerRect = new Rect(0f, 0f, 0f, 0f);
        this.buttonRect = new Rect(0f, 0f, (float)Screen.width, areaHeight);
        return;
      }
      this.steerRect = new Rect(0f, 0f, (float)Screen.width * 0.5f, areaHeight);
      // Example: touchRange 100 on a 1000-pixel-wide screen gives 0.1.
      this.touchScale = this.touchRange / (float)Screen.width;
      this.buttonRect = new Rect((float)Screen.width * 0.5f, 0f, (float)Screen.width * 0.5f, areaHeight);
    }

    private void ReadTouchSteering(Touch touch, ref float vertical, ref float horizontal)
    {
      Vector2 position = touch.position;
      // touchPosition is copied before the dead-zone clamp, so the clamp affects only the start
      // position.
      this.touchPosition = position;
      this.touchPosition.x = this.touchPosition.x / (float)Screen.width;
      this.touchPosition.y = this.touchPosition.y / (float)Screen.height;
      if (position.x < this.touchDeadZone * 0.5f)
      {
        position.x = this.touchDeadZone * 0.5f;
      }
      if (touch.phase == TouchPhase.Began)
      {
        this.touchStartPosition = position;
        this.touchStartPosition.x = this.touchStartPosition.x / (float)Screen.width;
        this.touchStartPosition.y = this.touchStartPosition.y / (float)Screen.height;
        this.isTouching = true;
      }
      else
      {
        // Example on a 1000-pixel-wide screen: a 5% rightward drag gives delta.x 0.5. That makes
        // vertical 0.25 times the absolute run offset times sensitivity, before the clamp.
        Vector2 delta = this.touchPosition - this.touchStartPosition;
        delta.x = delta.x / this.touchScale;
        delta.y = delta.y / this.touchScale;
        if (this.jumper.CurrentState == SkiJumperController.SkiJumperState.FLYING)
        {
          float scale = 0.5f;
          vertical = delta.x * scale;
          float speedScale = global::b.MathHelper.Abs(this.jumper.GetRunOffset());
          speedScale *= this.sensitivity;
          vertical *= speedScale;
          vertical = Math.Min(vertical, 1f);
          vertical = Math.Max(vertical, -1f);
          // Vertical drag drives the horizontal axis, negated and not scaled by run offset.
          horizontal = -delta.y * 0.5f;
          horizontal *= this.sensitivity;
          horizontal = Math.Min(horizontal, 1f);
          horizontal = Math.Max(horizontal, -1f);
        }
      }
    }

    private void ReadTilt(ref float vertical, ref float horizontal)
    {
      float tiltFactor = -4f;
      // Example: z 0.1 above the reference, run offset magnitude 0.5 and sensitivity 1 give 0.1 *
      // -4 * 0.5 = -0.2.
      vertical = (Input.acceleration.z - this.tiltReferenceZ) * tiltFactor;
      float speedScale = global::b.MathHelper.Abs(this.jumper.GetRunOffset());
      speedScale *= this.sensitivity;
      vertical *= speedScale;
      if (this.invertVertical)
      {
        vertical *= -1f;
      }
      vertical = Math.Min(vertical, 1f);
      vertical = Math.Max(vertical, -1f);
      // Uses absolute y tilt with no reference: y 0.3 gives -0.6, and 0.5 or more saturates at -1
      // when sensitivity is 1.
      horizontal = -Input.acceleration.y * 2f;
      horizontal *= this.sensitivity;
      horizontal = Math.Min(horizontal, 1f);
      horizontal = Math.Max(horizontal, -1f);
    }
  }
}
