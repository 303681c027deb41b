using System.Collections.Generic;
using System.Xml.Serialization;
using c;
using Magic.Game.Common.User;

namespace App.Ads
{
/// <summary>
/// The exposure and jump data of the current profile key until it has been sent; it lives in the
/// user config, which SaveToConfig() updates and UserConfigState.Save() writes.
/// </summary>
public class DigaStore
{
	private string key = string.Empty;

	private bool userProfile;

	private DigaLiveData data = new DigaLiveData();

	private static List<DigaLiveData> Stored
	{
		get
		{
			return ((XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig()).Diga;
		}
	}

	public void SelectProfile(string key, bool isUserProfile)
	{
		SaveToConfig();
		this.key = key ?? string.Empty;
		userProfile = isUserProfile;
		data = Stored.Find(d => d.Key == this.key) ?? new DigaLiveData { Key = this.key };
	}

	public void Clear()
	{
		data.Ads.Clear();
		data.Jumps.Clear();
	}

	public DigaLiveData GetLiveData()
	{
		return data;
	}

	// Keeps the data in the user config while it holds anything.
	public void SaveToConfig()
	{
		if (data.Ads.Count == 0 && data.Jumps.Count == 0)
		{
			Stored.Remove(data);
		}
		else if (!Stored.Contains(data))
		{
			Stored.Add(data);
		}
	}

	// Takes in what the owner's slots have seen since the last time, then builds the upload; null
	// when there is nothing to send.
	public DigaCommand BuildCommand(Telemetry owner)
	{
		foreach (AdSlot slot in owner.AdSlots)
		{
			data.AddAd(slot);
		}
		owner.ClearLiveData();
		if (data.Ads.Count == 0 && data.Jumps.Count == 0)
		{
			return null;
		}
		DigaCommand command = new DigaCommand(owner);
		command.Player = userProfile ? key : null;
		command.Device = userProfile ? null : key;
		command.Ads = new List<DigaAdRecord>(data.Ads);
		command.Jumps = new List<DigaJump>(data.Jumps);
		return command;
	}
}

public class DigaLiveData
{
	[XmlAttribute]
	public string Key;

	public List<DigaAdRecord> Ads { get; } = new List<DigaAdRecord>();

	public List<DigaJump> Jumps { get; } = new List<DigaJump>();

	// Adds what the slot's instances have seen (AdSlot.BuildAd) to the slot's record.
	public void AddAd(AdSlot slot)
	{
		if (slot.AdGroup == null)
		{
			return;
		}
		AdData ad = slot.BuildAd();
		if (ad.IsEmpty())
		{
			return;
		}
		DigaAdRecord record = Ads.Find(r => r.SlotId == slot.Id && r.BannerId == slot.AdGroup.BannerId);
		if (record == null)
		{
			record = new DigaAdRecord { SlotId = slot.Id, GroupId = slot.AdGroup.Id, BannerId = slot.AdGroup.BannerId, Data = new AdData() };
			Ads.Add(record);
		}
		for (int i = 0; i < 5; i++)
		{
			record.Data.AddSeconds(ad.Seconds[i], i);
			record.Data.AddViews(ad.Views[i], i);
		}
	}

	// One live jump; the two unnamed values are always 0.
	public void AddJump(int trackId, int tournamentId, int weather, RaceType raceType, int timeMs, int score, int jumps, int normalJumps, int unused9, int unused10, int distance, int assistedJumps)
	{
		Jumps.Add(new DigaJump
		{
			Track = trackId,
			Tournament = tournamentId,
			Weather = weather,
			RaceType = raceType,
			Time = timeMs,
			Score = score,
			Jumps = jumps,
			NormalJumps = normalJumps,
			Distance = distance,
			AssistedJumps = assistedJumps
		});
	}
}

public class DigaAdRecord
{
	public int SlotId;

	public int GroupId;

	public int BannerId;

	public AdData Data;
}

public class DigaJump
{
	public int Track;

	public int Tournament;

	public int Weather;

	public RaceType RaceType;

	public int Time;

	public int Score;

	public int Jumps;

	public int NormalJumps;

	public int Distance;

	public int AssistedJumps;
}
}
