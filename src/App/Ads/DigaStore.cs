using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Magic.Game.Common.User;

namespace App.Ads
{
// Exposure data kept per profile key until it has been sent; b() writes it to a file per key.
public class DigaStore
{
	private static readonly Dictionary<string, DigaLiveData> stores = new Dictionary<string, DigaLiveData>();

	private string key = string.Empty;

	private bool userProfile;

	private DigaLiveData data = new DigaLiveData();

	public void A(string key, bool isUserProfile)
	{
		this.key = key ?? string.Empty;
		userProfile = isUserProfile;
		if (!stores.TryGetValue(this.key, out data))
		{
			data = Load(FilePath());
			stores.Add(this.key, data);
		}
	}

	public void A()
	{
		data.Ads.Clear();
		data.Jumps.Clear();
	}

	public DigaLiveData a()
	{
		return data;
	}

	public void b()
	{
		try
		{
			using (StreamWriter writer = new StreamWriter(FilePath()))
			{
				new XmlSerializer(typeof(DigaLiveData)).Serialize(writer, data);
			}
		}
		catch (Exception e)
		{
			B.DebugLog.a(LogCat.DIGA, "saving DIGA data failed: " + e.Message);
		}
	}

	private string FilePath()
	{
		string name = key;
		foreach (char c in System.IO.Path.GetInvalidFileNameChars())
		{
			name = name.Replace(c, '_');
		}
		return System.IO.Path.Combine(Application.persistentDataPath, "Diga_" + name + ".xml");
	}

	private static DigaLiveData Load(string path)
	{
		try
		{
			if (File.Exists(path))
			{
				using (StreamReader reader = new StreamReader(path))
				{
					return (DigaLiveData)new XmlSerializer(typeof(DigaLiveData)).Deserialize(reader);
				}
			}
		}
		catch (Exception e)
		{
			B.DebugLog.a(LogCat.DIGA, "loading DIGA data failed: " + e.Message);
		}
		return new DigaLiveData();
	}

	public DigaCommand A(Telemetry owner)
	{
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
	public List<DigaAdRecord> Ads { get; } = new List<DigaAdRecord>();

	public List<DigaJump> Jumps { get; } = new List<DigaJump>();

	public void A(AdSlot slot)
	{
		AdData ad = slot.BuildAd();
		if (slot.AdGroup == null || ad.IsEmpty())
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
			record.Data.A(ad.Seconds[i], i);
			record.Data.a(ad.Views[i], i);
		}
	}

	public void A(int revisionId, int trackId, int eventTypeId, RaceType raceType, int trackProbePoints, int finalScore, int jumps, int normalJumps, int value9, int value10, int finalTrackDistance, int assistedJumps)
	{
		Jumps.Add(new DigaJump
		{
			RevisionId = revisionId,
			TrackId = trackId,
			EventTypeId = eventTypeId,
			RaceType = raceType,
			TrackProbePoints = trackProbePoints,
			FinalScore = finalScore,
			Jumps = jumps,
			NormalJumps = normalJumps,
			Value9 = value9,
			Value10 = value10,
			FinalTrackDistance = finalTrackDistance,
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
	public int RevisionId;

	public int TrackId;

	public int EventTypeId;

	public RaceType RaceType;

	public int TrackProbePoints;

	public int FinalScore;

	public int Jumps;

	public int NormalJumps;

	public int Value9;

	public int Value10;

	public int FinalTrackDistance;

	public int AssistedJumps;
}
}
