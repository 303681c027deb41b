/*
 * Collects ad-exposure telemetry for a list of AdSlots and sends it. Registered slots are grouped
 * by their AdGroup's BannerId into dense indices 0..n-1 in mSlotGroupIndexMap, and AdRefCount
 * counts the slots in each group. Update sums each group's visible area and gives every visible
 * slot a level from 0 to 4 based on its group's share of the total. Exposure is held in a
 * DigaStore keyed by profile, saved to the user config, and sent through a DigaSender whose result
 * events pass the command to DigaResultState. OnEnable2 must run first, since it creates the
 * store, banner selector, map and area array that the other methods use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Race.Base;
using B;
using C;
using App.Chat;
using c;
using App.States;

namespace App.Ads
{
	public class Telemetry : State
	{
		private const float SHOWN_TIMER_LIMIT = 180f;

		public List<int> GroupIndices;

		private BannerSelector mDIGAAssetManager;

		private DigaStore mDIGADataStorage;

		/// <summary>
		/// Visible area per group index, refilled on each Update; its length is the group count
		/// plus one.
		/// </summary>
		private float[] mGroupAreaCount;

		private DigaSender mInfoCommandHandler;

		public List<AdSlot> AdSlots = new List<AdSlot>();

		public bool AutoUpdate = true;

		/// <summary>
		/// Maps a BannerId to a group index; the indices stay contiguous because RemoveSlot
		/// renumbers them after each removal.
		/// </summary>
		private Dictionary<int, int> mSlotGroupIndexMap;

		private int mSlotGroupindexCount;

		public override void OnEnable2()
		{
			base.OnEnable2();
			mDIGAAssetManager = new BannerSelector();
			mDIGADataStorage = new DigaStore();
			// The default profile keys the store from DebugLog.GetDeviceId() with a false flag; any other
			// profile uses the player's nickname with true.
			if (State.GetState<C.ProfileState>().GetProfile().IsDefaultProfile)
			{
				mDIGADataStorage.SelectProfile(DebugLog.GetDeviceId(), false);
			}
			else
			{
				mDIGADataStorage.SelectProfile(State.GetState<C.ProfileState>().GetProfile().Player.Nickname, true);
			}
			RegisterScriptList(AdSlots, TryAddSlot, RemoveSlot);
			// CountAdGroups rebuilds the banner-to-index map from AdSlots, adds one to each slot's
			// AdRefCount, and returns the group count plus one as the array length.
			int num = CountAdGroups();
			mGroupAreaCount = new float[num];
			AccountState state = State.GetState<AccountState>();
			DigaRequestFactory dt = new DigaRequestFactory(this);
			// A sender is created up front; SendDigaData makes a new one only after a result event
			// has cleared it.
			mInfoCommandHandler = new DigaSender(dt, state.GetAccountKey(), 0);
			mInfoCommandHandler.A(false);
		}

		public override void OnEvent(object data, ref bool propagate)
		{
			if (data is C.ProfileState.ProfileChangedEvent)
			{
				if (State.GetState<C.ProfileState>().GetProfile().IsDefaultProfile)
				{
					mDIGADataStorage.SelectProfile(DebugLog.GetDeviceId(), false);
				}
				else
				{
					mDIGADataStorage.SelectProfile(State.GetState<C.ProfileState>().GetProfile().Player.Nickname, true);
				}
			}
			// Any final result cancels the sender, passes its command to DigaResultState and drops
			// the sender.
			if (data is DigaCompletedEvent || data is DigaFailedEvent || data is DigaCancelledEvent || data is DigaTimeoutEvent)
			{
				if (mInfoCommandHandler != null)
				{
					mInfoCommandHandler.Cancel();
					State.GetState<DigaResultState>().ReceiveResult(((IDigaTransport)mInfoCommandHandler).GetCommand());
					mInfoCommandHandler = null;
				}
			}
			base.OnEvent(data, ref propagate);
		}

		public override void HandleCommandResult(object response)
		{
			CommandBase dr = (CommandBase)response;
			// Results of non-DIGA commands are ignored.
			if (!(dr is DigaCommand))
			{
				return;
			}
			// Stored data is cleared only when HasFailed() is false, but the profile is saved in every
			// case.
			if (!dr.HasFailed())
			{
				DebugLog.Log(LogCat.DIGA, "command succeeded, clearing data");
				ClearStoredData();
			}
			SaveToProfile(false);
		}

		public void TryAddSlot(AdSlot slot)
		{
			if (slot == null)
			{
				DebugLog.LogWarning(LogCat.DIGA, "TryAddAdSlot: slot is null");
			}
			else if (!RegisterSlot(slot))
			{
				AdSlots.Remove(slot);
				Destroy(slot.gameObject.renderer);
			}
		}

		public bool RegisterSlot(AdSlot slot)
		{
			// CheckIds only logs duplicate Ids; registration goes on regardless.
			CheckIds();
			if (slot == null)
			{
				DebugLog.LogWarning(LogCat.DIGA, "error, slot is null");
				return false;
			}
			if (slot.AdGroup == null)
			{
				DebugLog.LogWarning(LogCat.DIGA, "error, adgroup for slot " + slot.Id + " is null", slot.gameObject);
				return false;
			}
			// BannerId 0 means no banner has been chosen yet; one is selected, and a slot still at
			// 0 is rejected, with a warning only when its group is not removeable.
			if (slot.AdGroup.BannerId == 0)
			{
				slot.AdGroup.BannerId = mDIGAAssetManager.SelectBanner(slot.AdGroup.Id, slot.AdGroup.Removeable);
				if (slot.AdGroup.BannerId == 0)
				{
					if (!slot.AdGroup.Removeable)
					{
						DebugLog.LogWarning(LogCat.DIGA, "error, no banner found for non-removeable slot " + slot.Id + ", group " + slot.AdGroup.Id, slot.gameObject);
					}
					return false;
				}
			}
			// A new BannerId takes the next index and the area array grows to count + 1; for
			// example, with two groups a third gets index 2 and the array length becomes 4.
			if (!mSlotGroupIndexMap.ContainsKey(slot.AdGroup.BannerId))
			{
				mSlotGroupIndexMap.Add(slot.AdGroup.BannerId, mSlotGroupindexCount);
				mSlotGroupindexCount++;
				mGroupAreaCount = new float[mSlotGroupindexCount + 1];
			}
			// Counts the slots sharing this group; RemoveSlot frees the group's index when the
			// count returns to zero.
			slot.AdGroup.AdRefCount++;
			return true;
		}

		public void ClearLiveData()
		{
			DebugLog.Log(LogCat.DIGA, "clearing live data");
			foreach (AdSlot item in AdSlots)
			{
				item.ResetInstances();
			}
		}

		public void ClearStoredData()
		{
			DebugLog.Log(LogCat.DIGA, "clearing stored data");
			mDIGADataStorage.Clear();
		}

		public DigaCommand BuildDigaCommand(bool forceEvenIfFuzzInfoEmpty)
		{
			DigaCommand ci = mDIGADataStorage.BuildCommand(this);
			DebugLog.Log(LogCat.DIGA, (ci != null) ? "Returning diga command" : "Returning empty diga command");
			// In developer mode without ForceDiga, stored data is discarded and null is returned, so
			// nothing is sent.
			if (DebugLog.FE && !DebugLog.ForceDiga)
			{
				DebugLog.Log(LogCat.DIGA, "developer mode is on, not sending DIGA data");
				mDIGADataStorage.Clear();
				return null;
			}
			return ci;
		}

		public DigaStore GetDataStore()
		{
			return mDIGADataStorage;
		}

		public void OnApplicationPause()
		{
			DebugLog.Log(LogCat.DIGA, "application goes to background, saving DIGA data");
			SaveToProfile(false);
		}

		public void RemoveSlot(AdSlot slot)
		{
			// The slot's data goes into the store's live data before its group is released.
			mDIGADataStorage.GetLiveData().AddAd(slot);
			slot.AdGroup.AdRefCount--;
			if (slot.AdGroup.AdRefCount == 0)
			{
				int num = -1;
				// A missing BannerId logs a warning and returns after the reference count has
				// already been decreased.
				try
				{
					num = mSlotGroupIndexMap[slot.AdGroup.BannerId];
				}
				catch (Exception)
				{
					DebugLog.LogWarning(LogCat.DIGA, "banner " + slot.AdGroup.BannerId + " not found in groupindex list, list size = " + mSlotGroupIndexMap.Count);
					return;
				}
				// Removing a group shifts every higher index down by one so the indices stay
				// 0..n-1; for example, {A:0, B:1, C:2} without B becomes {A:0, C:1}.
				mSlotGroupIndexMap.Remove(slot.AdGroup.BannerId);
				Dictionary<int, int> dictionary = new Dictionary<int, int>(mSlotGroupIndexMap.Count);
				foreach (KeyValuePair<int, int> item in mSlotGroupIndexMap)
				{
					int key = item.Key;
					int value = item.Value;
					if (value > num)
					{
						value--;
					}
					dictionary.Add(key, value);
				}
				mSlotGroupIndexMap = dictionary;
				mSlotGroupindexCount--;
			}
		}

		public void SaveToProfile(bool savingPermanently = false)
		{
			DebugLog.Log(LogCat.DIGA, "saving stored data to profile");
			mDIGADataStorage.SaveToConfig();
			// UserConfigState.Save() runs only when savingPermanently is false.
			if (!savingPermanently)
			{
				UserConfigState state = State.GetState<UserConfigState>();
				state.Save();
			}
		}

		public void SendDigaData()
		{
			DebugLog.Log(LogCat.DIGA, "AdManager.SendDigaData()");
			DigaCommand ci = BuildDigaCommand(false);
			// A null command sends nothing.
			if (ci == null)
			{
				return;
			}
			if (mInfoCommandHandler == null)
			{
				AccountState state = State.GetState<AccountState>();
				DigaRequestFactory dt = new DigaRequestFactory(this);
				mInfoCommandHandler = new DigaSender(dt, state.GetAccountKey(), 0);
			}
			// Any pending request is cancelled before the new command is sent.
			mInfoCommandHandler.Cancel();
			mInfoCommandHandler.A(false);
			((IDigaTransport)mInfoCommandHandler).Send(ci);
		}

		public bool SetAdTextures()
		{
			AccountState state = State.GetState<AccountState>();
			if (state == null)
			{
				DebugLog.LogError("AdManager.SetAdTextures failed, args == null");
				return false;
			}
			// Edition.Id selects which texture each slot's group shows.
			ApplyTextures(state.Edition.Id, AdSlots, mDIGAAssetManager);
			return true;
		}

		public static void ApplyTextures(string edition, List<AdSlot> ads, BannerSelector assetManager)
		{
			if (ads == null)
			{
				return;
			}
			foreach (AdSlot ad in ads)
			{
				GameObject gameObject = ad.gameObject;
				// Slots without a GameObject, renderer, shared material or AdGroup are skipped;
				// Unity objects convert to false when they are missing or destroyed.
				if (!gameObject || !gameObject.renderer || !gameObject.renderer.sharedMaterial || !ad.AdGroup)
				{
					continue;
				}
				List<string> editions = ad.AdGroup.Editions;
				if (editions == null)
				{
					continue;
				}
				// The first matching position in Editions is the index into Textures; a missing
				// edition, or a Textures list that is too short, leaves the material unchanged.
				int num = -1;
				for (int i = 0; i < editions.Count; i++)
				{
					if (editions[i] == edition)
					{
						num = i;
						break;
					}
				}
				if (num >= 0 && num < ad.AdGroup.Textures.Count)
				{
					// With the asset loader the stored path is used as it is; otherwise it is
					// prefixed with Assets/.
					Texture texture = (!AssetResolver.UseAssetLoader()) ? (AssetResolver.Load("Assets/" + ad.AdGroup.Textures[num]) as Texture) : (AssetLoader.Load(ad.AdGroup.Textures[num]) as Texture);
					if (texture != null)
					{
						gameObject.renderer.sharedMaterial.mainTexture = texture;
					}
					else
					{
						if (string.IsNullOrEmpty(ad.AdGroup.Textures[num]))
						{
							DebugLog.LogError("Ad Group '" + ad.AdGroup.name + "' (Id: " + ad.AdGroup.Id + "): No Texture was assigned for '" + edition + "'");
						}
						else
						{
							DebugLog.LogError("Ad Group '" + ad.AdGroup.name + "' (Id: " + ad.AdGroup.Id + "): Could not load '" + ad.AdGroup.Textures[num] + "'");
						}
					}
				}
				// The banner is reselected for every slot that passed the checks, whether or not a
				// texture was applied.
				if (assetManager != null)
				{
					ad.AdGroup.BannerId = assetManager.SelectBanner(ad.AdGroup.Id, ad.AdGroup.Removeable);
				}
			}
		}

		public void Update()
		{
			if (!AutoUpdate)
			{
				return;
			}
			// Sums the visible area over all slots; when nothing is visible, the levels are left
			// unchanged.
			float num = 0f;
			foreach (AdSlot mScriptAdslot in AdSlots)
			{
				num += mScriptAdslot.VisibleArea;
			}
			if (num > 0f)
			{
				for (int i = 0; i < mGroupAreaCount.Length; i++)
				{
					mGroupAreaCount[i] = 0f;
				}
				foreach (AdSlot mScriptAdslot2 in AdSlots)
				{
					// Slots without a banner or without visible area neither add to a group nor
					// get a level.
					if (mScriptAdslot2.AdGroup.BannerId == 0 || mScriptAdslot2.VisibleArea <= 0f)
					{
						continue;
					}
					int num2 = -1;
					try
					{
						num2 = mSlotGroupIndexMap[mScriptAdslot2.AdGroup.BannerId];
					}
					catch (Exception)
					{
						DebugLog.Log(LogCat.DIGA, "groupindex " + mScriptAdslot2.AdGroup.BannerId + " not found for banner");
						continue;
					}
					mGroupAreaCount[num2] += mScriptAdslot2.VisibleArea;
				}
				foreach (AdSlot mScriptAdslot3 in AdSlots)
				{
					if (mScriptAdslot3.AdGroup.BannerId == 0 || mScriptAdslot3.VisibleArea <= 0f)
					{
						continue;
					}
					int num3 = -1;
					try
					{
						num3 = mSlotGroupIndexMap[mScriptAdslot3.AdGroup.BannerId];
					}
					catch (Exception)
					{
						DebugLog.Log(LogCat.DIGA, "groupindex " + mScriptAdslot3.AdGroup.BannerId + "not found for banner");
						continue;
					}
					// The level is the group's share of all visible area times five, capped at 4;
					// for example, a total of 10 and a group of 3 give 1.5, which is level 1, and
					// a group holding all 10 gives 5, capped to 4.
					float num4 = mGroupAreaCount[num3] / num * 5f;
					if (num4 >= 5f)
					{
						num4 = 4f;
					}
					mScriptAdslot3.SetInstanceLevel((int)num4);
				}
			}
		}

		private int CountAdGroups()
		{
			// Starts the map and counter from empty, and every slot, including repeats of one
			// BannerId, adds one to its group's AdRefCount.
			GroupIndices = new List<int>(AdSlots.Count);
			mSlotGroupIndexMap = new Dictionary<int, int>();
			mSlotGroupindexCount = 0;
			foreach (AdSlot mScriptAdslot in AdSlots)
			{
				if (!mSlotGroupIndexMap.ContainsKey(mScriptAdslot.AdGroup.BannerId))
				{
					mSlotGroupIndexMap.Add(mScriptAdslot.AdGroup.BannerId, mSlotGroupindexCount);
					mSlotGroupindexCount++;
				}
				mScriptAdslot.AdGroup.AdRefCount++;
			}
			return mSlotGroupindexCount + 1;
		}

		private void CheckIds()
		{
			// Compares every pair once and logs each duplicate Id without changing anything.
			for (int i = 0; i < AdSlots.Count; i++)
			{
				for (int j = i + 1; j < AdSlots.Count; j++)
				{
					if (AdSlots[i].Id == AdSlots[j].Id)
					{
						DebugLog.LogWarning(LogCat.DIGA, "ERROR: duplicate adslot IDs (" + AdSlots[i].Id + ") found on gameobjects '" + AdSlots[i].gameObject.name + "' and '" + AdSlots[j].gameObject.name + "'");
					}
				}
			}
		}
	}
}
