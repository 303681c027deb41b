/*
 * Install points the engine's scene and asset loaders at Load and Asset, which build empty
 * GameObject trees carrying just the names and components that callers look up. Load picks its
 * tree by the requested name; a name ending in "Shared" also stores the rest of the name in track,
 * so a later Load of exactly that rest builds the hill. Loading the track before its Shared scene
 * builds nothing. Asset builds the avatar template once under an inactive "Prefabs" root and then
 * hands back the same Avatar object on every call. Curve turns the point tables into spline
 * control points.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
/// <summary>
/// The engine's scene and prefab loading: since the scenes are not written, a requested race scene or the
/// avatar prefab is a blank placeholder holding only the objects and components the code looks up by name.
/// The hill: in-run (RampCurve) ending at the take-off edge z = 0, landing hill (SnowCurve), outrun (FinishCurve).
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Each row is (z, y): Curve puts the first column on z and the second on y, with x always 0.
	/// </summary>
	private static readonly float[,] Ramp = { { -62f, 34f }, { -45f, 24.2f }, { -30f, 15.5f }, { -18f, 8.5f }, { -9f, 3.2f }, { -3f, 0.6f }, { 0f, 0f } };
	private static readonly float[,] Snow = { { 0f, -5f }, { 10f, -9f }, { 30f, -19.5f }, { 60f, -39f }, { 90f, -61f }, { 120f, -82f }, { 140f, -93f }, { 160f, -99f }, { 180f, -101f }, { 260f, -101f } };
	/// <summary>
	/// The outrun's first two points lie on the last stretch of the landing hill, which runs on to
	/// z = 260.
	/// </summary>
	private static readonly float[,] Outrun = { { 150f, -96.5f }, { 180f, -101f }, { 220f, -101f }, { 260f, -101f } };
	private static readonly string[] Clips = { "startPrepare", "startWait", "startStandup", "startPush", "ski", "leg_jitter", "jump_prepare", "jump", "fly", "fly_leftArm", "fly_rightArm", "fly_forward", "fly_panic", "approach", "approach_fail", "telemark", "kacherl", "rodeln", "finish_brake", "menu" };
	/// <summary>
	/// Set by a "Shared" load; until then no name equals it except by chance, so no track is built.
	/// </summary>
	private static string track;
	private static GameObject prefabs;

	public static void Install()
	{
		Engine.SceneLoader = Load;
		Engine.AssetLoader = Asset;
	}

	public static void Load(string name)
	{
		if (name == "Games.SkiJumping/Menu")
		{
			Child(new GameObject("Menu"), "AvatarPosition");
		}
		else if (name == "Hud")
		{
			GameObject hud = new GameObject("Hud");
			Child(hud, "HudBackground").AddComponent<GUITexture>();
			Child(hud, "AdTop");
			Child(hud, "AdBottom");
			Child(hud, "AdResult");
		}
		else if (name.EndsWith("Shared"))
		{
			// For example, "HillShared" stores "Hill", and a later Load("Hill") builds the track.
			track = name.Substring(0, name.Length - "Shared".Length);
			GameObject shared = new GameObject("TrackShared");
			foreach (string crowd in new[] { "Cheer02_Left", "Cheer02_Right", "Boo02_Left", "Boo02_Right" })
			{
				Child(shared, crowd).AddComponent<AudioSource>().clip = new AudioClip();
			}
		}
		else if (name == track)
		{
			GameObject root = new GameObject("Track");
			Curve(root, "RampCurve", Ramp);
			Curve(root, "SnowCurve", Snow);
			Curve(root, "FinishCurve", Outrun);
			Child(root, "FinishArea").transform.position = new Vector3(0f, -101f, 200f);
			GameObject camera = Child(root, "GameCamera");
			camera.AddComponent<Camera>();
			camera.AddComponent<SmoothLookAtJumper>();
			Child(root, "StartCamera").AddComponent<Camera>().transform.position = new Vector3(6f, 38f, -70f);
			Child(root, "FinishCamera").AddComponent<Camera>().transform.position = new Vector3(30f, -95f, 210f);
			Child(root, "Replay").AddComponent<ReplayCamera>().transform.position = new Vector3(40f, -60f, 100f);
			Child(root, "Windsock").AddComponent<Windsock>().transform.position = new Vector3(8f, 2f, 0f);
			Child(root, "MarkerTutorial").AddComponent<MeshRenderer>();
		}
	}

	public static Object Asset(string path, Type type)
	{
		// Any other path, or a type that cannot hold a GameObject, yields null.
		if (path != "Avatar/Games.SkiJumping/Avatar" || !type.IsAssignableFrom(typeof(GameObject)))
		{
			return null;
		}
		// Unity's bool test on an Object also treats a destroyed root as missing, so the template
		// is rebuilt after destruction.
		if (!prefabs)
		{
			prefabs = new GameObject("Prefabs");
			// The template stays inactive, so its components stay idle while it is only a source.
			prefabs.SetActive(false);
			GameObject avatar = Child(prefabs, "Avatar");
			GameObject model = Child(avatar, "SkierModel");
			Child(model, "CameraTransform").transform.localPosition = new Vector3(0f, 1.5f, -4f);
			GameObject skier = Child(Child(model, "SkierOffset"), "Skier");
			Child(Child(skier, "RootBone"), "bck_c").transform.localPosition = new Vector3(0f, 1f, 0f);
			Child(skier, "Suit").AddComponent<DressCustomizer>();
			Animation animation = skier.AddComponent<Animation>();
			foreach (string clip in Clips)
			{
				// Six clips loop; the rest play once and last 1 second, except startStandup.
				bool loop = clip == "ski" || clip == "startWait" || clip == "leg_jitter" || clip == "fly" || clip == "approach" || clip == "menu";
				animation.AddClip(new AnimationClip { name = clip, length = clip == "startStandup" ? 0.7916679f : 1f, wrapMode = loop ? WrapMode.Loop : WrapMode.Once }, clip);
			}
			GameObject sounds = Child(model, "Sounds");
			foreach (string sound in new[] { "SkiWind", "SkiCarve", "Jumping", "Wind" })
			{
				Child(sounds, sound).AddComponent<AudioSource>().clip = new AudioClip();
			}
		}
		return prefabs.transform.Find("Avatar").gameObject;
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	/// <summary>A spline whose control points are child transforms at (0, y, z), each facing along the curve.</summary>
	private static void Curve(GameObject root, string name, float[,] points)
	{
		GameObject curve = Child(root, name);
		int n = points.GetLength(0);
		for (int i = 0; i < n; i++)
		{
			// Neighbour indices clamp at the ends, so an end point faces its only neighbour. For
			// Ramp at i = 0, a = 0 and b = 1, giving the direction (0, -9.8, 17).
			int a = Math.Max(0, i - 1), b = Math.Min(n - 1, i + 1);
			GameObject point = Child(curve, name + i);
			point.transform.position = new Vector3(0f, points[i, 1], points[i, 0]);
			point.transform.rotation = Quaternion.LookRotation(new Vector3(0f, points[b, 1] - points[a, 1], points[b, 0] - points[a, 0]));
		}
		// The controller is added only after every control point child exists.
		curve.AddComponent<DSplineController>();
	}
}
}
