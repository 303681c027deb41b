using System.Collections.Generic;
using UnityEngine;

/// <summary>Suit colours and suit texture of one jumper mesh; Update() applies them to its material.</summary>
public class DressCustomizer : MonoBehaviour
{
	public Color Color0;
	public Color Color1;
	public int DetailTexture;
	public List<Texture2D> DetailTextures = new List<Texture2D>();

	public void Update()
	{
		if (!gameObject.renderer || !gameObject.renderer.sharedMaterial)
		{
			return;
		}
		Material m = gameObject.renderer.sharedMaterial;
		m.color = Color0;
		if (DetailTexture >= 0 && DetailTexture < DetailTextures.Count)
		{
			m.mainTexture = DetailTextures[DetailTexture];
		}
	}
}

/// <summary>Flutters about DefaultAngle (degrees about the down axis) unless PauseRotation is set.</summary>
public class Windsock : MonoBehaviour
{
	public float DefaultAngle;
	public bool PauseRotation;

	public void Update()
	{
		if (!PauseRotation)
		{
			transform.rotation = Quaternion.AngleAxis(DefaultAngle + 5f * (float)System.Math.Sin(Time.time * 3f), new Vector3(0f, -1f, 0f));
		}
	}
}

/// <summary>Turns the camera it sits on smoothly toward Target while Enabled.</summary>
public class SmoothLookAtJumper : MonoBehaviour
{
	public Transform Target;
	public bool Enabled;
	public float Damping = 6f;

	public void LateUpdate()
	{
		if (Enabled && Target)
		{
			Quaternion look = Quaternion.LookRotation(Target.position - transform.position);
			transform.rotation = Quaternion.Slerp(transform.rotation, look, Damping * Time.deltaTime);
		}
	}
}

/// <summary>Replay camera: while Enabled, puts ControlledCamera at this object and aims it at Target.</summary>
public class ReplayCamera : MonoBehaviour
{
	public GameObject Target;
	public bool Enabled;
	public GameObject ControlledCamera;

	public void LateUpdate()
	{
		if (Enabled && Target && ControlledCamera)
		{
			ControlledCamera.transform.position = transform.position;
			ControlledCamera.transform.rotation = Quaternion.LookRotation(Target.transform.position - transform.position);
		}
	}
}
