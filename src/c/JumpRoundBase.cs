using System;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

namespace c
{
/// <summary>
/// A player's round: credit (Mg, also the physics seed), run time, wind points, recording
/// platform, appearance, physics revision, data type and competitor. Travels as base64 protobuf.
/// </summary>
[ProtoContract]
public abstract class JumpRoundBase
{
	public enum DataType
	{
		TRAINING,
		QUALIFYING,
		TOURNAMENT
	}

	[ProtoMember(1)]
	public int Mg;
	[ProtoMember(2)]
	public int Mh;
	[ProtoMember(3)]
	public int MH;
	[ProtoMember(4)]
	public int Mi;
	[ProtoMember(5)]
	public RoundSettings Mj;
	[ProtoMember(6)]
	public int MJ;
	[ProtoMember(7)]
	public int Mk;
	[ProtoMember(8)]
	public Competitor MK;

	protected JumpRoundBase()
	{
	}

	protected JumpRoundBase(DataType type, int credit, Competitor competitor, RoundSettings settings)
	{
		Mk = (int)type;
		Mg = credit;
		MK = competitor;
		Mj = settings;
		Mi = (int)Application.platform;
	}

	public virtual void Reset()
	{
		Mh = 0;
		MH = 0;
	}

	public abstract string Serialize();

	public override string ToString()
	{
		return GetType().Name + ": Type=" + Mk + " Credit=" + Mg + " Player=" + (MK == null ? "" : MK.Mf) + " Revision=" + MJ + " Platform=" + Mi + " Time=" + Mh;
	}

	public string A(JumpRoundBase round, RuntimeTypeModel model)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			model.Serialize(stream, round);
			return Convert.ToBase64String(stream.ToArray());
		}
	}

	/// <summary>The inverse of A(...); null for null, empty or unreadable data.</summary>
	public static T CreateFromModel<T>(string data, RuntimeTypeModel model) where T : JumpRoundBase
	{
		if (string.IsNullOrEmpty(data))
		{
			return null;
		}
		try
		{
			using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
			{
				return model.Deserialize(stream, null, typeof(T)) as T;
			}
		}
		catch (Exception)
		{
			return null;
		}
	}
}

[ProtoContract]
public class Competitor
{
	[ProtoMember(1)]
	public string Mf;
	[ProtoMember(2)]
	public string MF;
}

[ProtoContract]
public class RoundSettings
{
}
}
