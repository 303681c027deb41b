// Stand-in for the Unity 4 engine (not the engine): animation playback as timed data, audio and rigid bodies as plain data.
using System.Collections.Generic;

namespace UnityEngine
{
public enum AnimationBlendMode
{
	Blend,
	Additive
}

public enum QueueMode
{
	CompleteOthers = 0
}

public enum WrapMode
{
	Default = 0,
	Once = 1,
	Loop = 2,
	PingPong = 4
}

public class AnimationClip : Object
{
	public float length { get; set; }
	public WrapMode wrapMode { get; set; }
}

public class TrackedReference
{
	public static implicit operator bool(TrackedReference r)
	{
		return r != null;
	}
}

public sealed class AnimationState : TrackedReference
{
	public AnimationClip clip { get; internal set; }
	public string name { get; internal set; }
	public float speed { get; set; } = 1f;
	public int layer { get; set; }
	public AnimationBlendMode blendMode { get; set; }
	public bool enabled { get; set; }
	public float weight { get; set; }
	public float time { get; set; }
	public WrapMode wrapMode { get; set; }

	internal AnimationState Copy()
	{
		return (AnimationState)MemberwiseClone();
	}

	public float normalizedTime
	{
		get { return clip.length > 0f ? time / clip.length : 0f; }
		set { time = value * clip.length; }
	}
}

public sealed class Animation : Behaviour
{
	private List<AnimationState> states = new List<AnimationState>();
	private List<AnimationState> queue = new List<AnimationState>();
	public AnimationClip clip { get; set; }

	internal override void Cloned()
	{
		states = states.ConvertAll(s => s.Copy());
		queue = new List<AnimationState>();
	}

	public AnimationState this[string name]
	{
		get { return states.Find(s => s.name == name); }
	}

	public void AddClip(AnimationClip clip, string newName)
	{
		states.RemoveAll(s => s.name == newName);
		states.Add(new AnimationState { clip = clip, name = newName, wrapMode = clip.wrapMode });
		if (this.clip == null)
		{
			this.clip = clip;
		}
	}

	public AnimationClip GetClip(string name)
	{
		return this[name]?.clip;
	}

	public bool IsPlaying(string name)
	{
		AnimationState s = this[name];
		return s != null && s.enabled;
	}

	public bool Play()
	{
		return clip != null && Play(states.Find(s => s.clip == clip)?.name ?? "");
	}

	public bool Play(string name)
	{
		AnimationState s = this[name];
		if (s == null)
		{
			return false;
		}
		foreach (AnimationState o in states)
		{
			if (o != s && o.layer == s.layer)
			{
				o.enabled = false;
				o.time = 0f;
			}
		}
		queue.RemoveAll(q => q.layer == s.layer);
		Blend(name);
		return true;
	}

	/// <summary>
	/// fadeLength is ignored in this stub: the state starts at once at full weight, whereas Unity
	/// fades over fadeLength seconds.
	/// </summary>
	public void CrossFade(string name, float fadeLength)
	{
		Play(name);
	}

	/// <summary>
	/// Weight goes straight to 1 here, whereas Unity fades it toward the target weight over 0.3
	/// seconds by default.
	/// </summary>
	public void Blend(string name)
	{
		AnimationState s = this[name];
		if (s != null)
		{
			if (!s.enabled)
			{
				s.time = 0f;
			}
			s.enabled = true;
			s.weight = 1f;
		}
	}

	public AnimationState PlayQueued(string name)
	{
		return PlayQueued(name, QueueMode.CompleteOthers);
	}

	public AnimationState PlayQueued(string name, QueueMode mode)
	{
		AnimationState s = this[name];
		if (s != null)
		{
			if (!states.Exists(o => o.enabled && o.layer == s.layer))
			{
				Play(name);
			}
			else
			{
				queue.Add(s);
			}
		}
		return s;
	}

	public void Stop()
	{
		states.ForEach(s => Stop(s.name));
		queue.Clear();
	}

	public void Stop(string name)
	{
		AnimationState s = this[name];
		if (s != null)
		{
			s.enabled = false;
			s.time = 0f;
		}
	}

	/// <summary>
	/// Empty in this stub, whereas Unity applies the current states to the transforms.
	/// </summary>
	public void Sample()
	{
	}

	internal void Advance(float dt)
	{
		foreach (AnimationState s in states)
		{
			if (s.enabled)
			{
				s.time += dt * s.speed;
				if ((s.wrapMode == WrapMode.Once || s.wrapMode == WrapMode.Default) && (s.time >= s.clip.length || s.time < 0f))
				{
					Stop(s.name);
				}
			}
		}
		foreach (AnimationState q in queue.ToArray())
		{
			if (!states.Exists(o => o.enabled && o.layer == q.layer))
			{
				queue.Remove(q);
				Play(q.name);
			}
		}
	}
}

public sealed class AudioClip : Object
{
}

/// <summary>
/// Play, Stop and PlayOneShot do nothing in this stub, whereas Unity plays the clip.
/// </summary>
public sealed class AudioSource : Behaviour
{
	public AudioClip clip { get; set; }
	public float volume { get; set; } = 1f;

	public void Play()
	{
	}

	public void Stop()
	{
	}

	public void PlayOneShot(AudioClip clip)
	{
	}
}

public enum RigidbodyInterpolation
{
	None,
	Interpolate
}

public sealed class Rigidbody : Component
{
	public bool detectCollisions { get; set; } = true;
	public bool isKinematic { get; set; }
	public Vector3 velocity { get; set; }
	public Vector3 angularVelocity { get; set; }
	public RigidbodyInterpolation interpolation { get; set; }

	public Vector3 position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	public Quaternion rotation
	{
		get { return transform.rotation; }
		set { transform.rotation = value; }
	}
}
}
