/*
 * Drives the ski-jumping game menu scene. Enabling loads the menu scene, and the late-enable step
 * spawns the avatar prefab, parents it under the menu, starts its animations and collects the
 * DressCustomizer nodes. Dress colour and suit live in the profile settings:
 * RefreshDressFromSettings reads them and feeds ApplyDressStyle, which writes them back, pushes
 * them onto the customizers and mirrors them into the customize menu when it is visible.
 * SetSkierVisible hides objects named "Skier" and remembers them so that showing can reactivate
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using B;
using UnityEngine;
using Object = UnityEngine.Object;

public class ModeGameMenu : ModeMenu
{
	/// <summary>
	/// Set in OnLateEnable only when a "Menu" object is found; while null, ApplyDressStyle skips
	/// both the settings write and the customizer update.
	/// </summary>
	private List<DressCustomizer> mCustomizerNodes;

	/// <summary>
	/// Stack of objects deactivated by SetSkierVisible(false). Entries are pushed at the end and
	/// popped from the end when the skier is shown again.
	/// </summary>
	private LinkedList<GameObject> mDeactivatedObjects = new LinkedList<GameObject>();

	private GameObject mSkier;

	public override void OnDisable2()
	{
		mCustomizerNodes = null;
		// Only the references are dropped, so any objects hidden by SetSkierVisible(false) are not
		// reactivated here.
		mDeactivatedObjects.Clear();
		Object.Destroy(GameObject.Find("Menu"));
		if (mSkier != null)
		{
			Object.Destroy(mSkier);
			mSkier = null;
		}
		base.OnDisable2();
	}

	public override void OnEnable2()
	{
		base.OnEnable2();
		LoadScene("Games.SkiJumping/Menu", true);
	}

	public override void OnEvent(object aObject, ref bool aHandled)
	{
		base.OnEvent(aObject, ref aHandled);
		// A different profile carries different saved dress settings, so the avatar is redressed.
		if (aObject is C.ProfileState.ProfileChangedEvent)
		{
			RefreshDressFromSettings();
		}
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		ActivateMenuObjects();
		GameObject gameObject = (GameObject)(object)Race.Base.AssetLoader.Load("Avatar/Games.SkiJumping/Avatar.prefab");
		if (gameObject != null)
		{
			mSkier = (GameObject)(object)Object.Instantiate((Object)gameObject);
			Transform[] componentsInChildren = mSkier.GetComponentsInChildren<Transform>();
			foreach (Transform transform in componentsInChildren)
			{
				// GetComponentsInChildren includes the root's own Transform, so the whole avatar
				// moves to layer 8.
				transform.gameObject.layer = 8;
			}
		}
		GameObject gameObject2 = GameObject.Find("Menu");
		if (gameObject2 != null)
		{
			Animation[] componentsInChildren2 = gameObject2.GetComponentsInChildren<Animation>();
			foreach (Animation animation in componentsInChildren2)
			{
				animation.Play();
			}
			GameObject gameObject3 = GameObject.Find("AvatarPosition");
			// The avatar is placed at "AvatarPosition" if that object exists, otherwise under the
			// menu root. Zeroing the local position puts it exactly on that anchor.
			mSkier.transform.parent = ((!(gameObject3 != null)) ? gameObject2.transform : gameObject3.transform);
			mSkier.transform.localPosition = Vector3.zero;
			Animation[] componentsInChildren3 = mSkier.GetComponentsInChildren<Animation>();
			// Only the Animation on a child named "Skier" gets the "menu" clip; if several match,
			// the first one wins.
			Animation animation2 = componentsInChildren3.Where((Animation anim) => anim.gameObject.name == "Skier").FirstOrDefault();
			if (animation2 != null)
			{
				animation2.Play("menu");
			}
			Transform[] componentsInChildren4 = mSkier.GetComponentsInChildren<Transform>();
			// Every child whose name starts with "Ski_" is hidden for the menu pose.
			foreach (Transform t in from child in componentsInChildren4
				where child.gameObject.name.StartsWith("Ski_")
				select child)
			{
				t.gameObject.active = false;
			}
			mCustomizerNodes = AddNodes<DressCustomizer>(gameObject2);
		}
		// This also runs when no menu was found; in that case ApplyDressStyle only forwards the
		// values to the customize menu.
		RefreshDressFromSettings();
	}

	protected override void ApplyScene(string aId)
	{
		base.ApplyScene(aId);
		ActivateMenuObjects();
	}

	/// <summary>
	/// Returns the largest DetailTextures count among the customizers and warns when a larger count
	/// follows a nonzero one. For counts 3 then 5 it warns and returns 5; for 5 then 3 it returns 5
	/// without a warning. With no customizers it returns 0.
	/// </summary>
	public int GetSuitCount()
	{
		int num = 0;
		foreach (DressCustomizer mCustomizerNode in mCustomizerNodes)
		{
			if (mCustomizerNode.DetailTextures.Count > num)
			{
				if (num != 0)
				{
					DebugLog.LogWarning("ModeGameMenu.GetSuitCount: unequal DressCustomizer detail texture count detected", null);
				}
				num = mCustomizerNode.DetailTextures.Count;
			}
		}
		return num;
	}

	public void SetSkierVisible(bool aEnabled)
	{
		if (!aEnabled)
		{
			GameObject gameObject;
			// GameObject.Find only returns active objects, so deactivating each found hierarchy
			// lets the loop move on to the next "Skier" and end.
			while ((gameObject = GameObject.Find("Skier")) != null)
			{
				Transform[] componentsInChildren = gameObject.GetComponentsInChildren<Transform>();
				Transform[] array = componentsInChildren;
				foreach (Transform transform in array)
				{
					mDeactivatedObjects.AddLast(transform.gameObject);
					transform.gameObject.active = false;
				}
			}
			return;
		}
		// Objects are reactivated in the reverse order of hiding. Destroyed entries, which compare
		// equal to null, are dropped without being touched.
		while (mDeactivatedObjects.Count > 0)
		{
			if (mDeactivatedObjects.Last.Value != null)
			{
				mDeactivatedObjects.Last.Value.active = true;
			}
			mDeactivatedObjects.RemoveLast();
		}
		if (mSkier != null)
		{
			// After reactivation the "menu" clip is started again on the avatar's "Skier"
			// animation.
			Animation[] componentsInChildren2 = mSkier.GetComponentsInChildren<Animation>();
			Animation animation = componentsInChildren2.Where((Animation anim) => anim.gameObject.name == "Skier").FirstOrDefault();
			if (animation != null)
			{
				animation.Play("menu");
			}
		}
	}

	public void ApplyDressStyle(float aDressColor, int aSuit)
	{
		if (mCustomizerNodes != null)
		{
			XmlDictionary settings = GetState<C.ProfileState>().GetProfile().Settings;
			string result;
			// The value is written only when it is missing or its text differs. Reapplying the
			// same values therefore does not mark the settings unsaved. A false OnlineSaved is
			// what makes DressCustomizeMenu upload them.
			if (!settings.TryGetValue("DressColor", out result) || result != aDressColor.ToString())
			{
				settings["DressColor"] = aDressColor.ToString();
				settings.OnlineSaved = false;
			}
			if (!settings.TryGetValue("Suit", out result) || result != aSuit.ToString())
			{
				settings["Suit"] = aSuit.ToString();
				settings.OnlineSaved = false;
			}
			// Both colours use the same aDressColor value and differ only in the other two
			// arguments: (0.8, 1) for Color1 and (1, 0.5) for Color0.
			Color color = DebugLog.ColorFromHsv(aDressColor, 0.8f, 1f);
			Color color2 = DebugLog.ColorFromHsv(aDressColor, 1f, 0.5f);
			foreach (DressCustomizer mCustomizerNode in mCustomizerNodes)
			{
				mCustomizerNode.Color0 = color2;
				mCustomizerNode.Color1 = color;
				mCustomizerNode.DetailTexture = aSuit;
			}
		}
		// Keeps the customize menu's slider and suit in step with the values just applied.
		if (GetState<SkiJumping.DressCustomizeMenu>().IsVisible())
		{
			GetState<SkiJumping.DressCustomizeMenu>().SetColorAndSuit(aDressColor, aSuit);
		}
	}

	/// <summary>
	/// A missing DressColor gives a random value in [0, 360). ApplyDressStyle then stores it, so it
	/// stays fixed afterwards. Unparsable or overflowing text falls back to 0, and so does a
	/// missing or bad Suit.
	/// </summary>
	public void RefreshDressFromSettings()
	{
		XmlDictionary settings = GetState<C.ProfileState>().GetProfile().Settings;
		float result = 0f;
		string result2;
		if (settings.TryGetValue("DressColor", out result2))
		{
			try
			{
				// Parsing uses the current culture, like the float ToString that ApplyDressStyle
				// uses when writing.
				result = Convert.ToSingle(result2);
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}
		}
		else
		{
			System.Random random = new System.Random();
			result = (float)(random.NextDouble() * 360.0);
		}
		int result3 = 0;
		if (settings.TryGetValue("Suit", out result2))
		{
			try
			{
				result3 = Convert.ToInt32(result2);
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}
		}
		ApplyDressStyle(result, result3);
	}

	private void ActivateMenuObjects()
	{
		// Called after the scene loads and after each ApplyScene, so the shared track root stays
		// off while the menu root is on.
		DebugLog.SetRootActive("TrackShared", false);
		DebugLog.SetRootActive("Menu", true);
	}
}
