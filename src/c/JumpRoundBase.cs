/*
 * Holds one round's data and moves it as base64 text of protobuf bytes, written and read through a
 * RuntimeTypeModel that the caller passes in. Subclasses supply Serialize, and the static
 * CreateFromModel reads the text back into the requested subclass. The ProtoMember numbers are the
 * field tags on the wire, so data written earlier can only be read while those numbers stay the
 * same.
 */
using System;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

namespace c
{
/// <summary>
/// A player's round: credit (Credit, also the physics seed), run time, wind points, recording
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
	public int Credit;
	[ProtoMember(2)]
	public int TotalTime;
	[ProtoMember(3)]
	public int WindPoints;
	[ProtoMember(4)]
	public int Platform;
	[ProtoMember(5)]
	public RoundSettings Appearance;
	[ProtoMember(6)]
	public int PhysicsRevision;
	[ProtoMember(7)]
	public int RoundType;
	[ProtoMember(8)]
	public Competitor Player;

	protected JumpRoundBase()
	{
	}

	protected JumpRoundBase(DataType type, int credit, Competitor competitor, RoundSettings settings)
	{
		RoundType = (int)type;
		Credit = credit;
		Player = competitor;
		Appearance = settings;
		// Stores the integer value of Unity's RuntimePlatform for the running build.
		Platform = (int)Application.platform;
	}

	/// <summary>
	/// Clears only time and wind points; credit, player, appearance, type and revision stay.
	/// </summary>
	public virtual void Reset()
	{
		TotalTime = 0;
		WindPoints = 0;
	}

	public abstract string Serialize();

	public override string ToString()
	{
		// A null player gives an empty nickname instead of throwing.
		return GetType().Name + ": Type=" + RoundType + " Credit=" + Credit + " Player=" + (Player == null ? "" : Player.Nickname) + " Revision=" + PhysicsRevision + " Platform=" + Platform + " Time=" + TotalTime;
	}

	/// <summary>
	/// Writes the round passed in, not this instance, then base64-encodes the whole buffer.
	/// </summary>
	public string SerializeWithModel(JumpRoundBase round, RuntimeTypeModel model)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			model.Serialize(stream, round);
			return Convert.ToBase64String(stream.ToArray());
		}
	}

	/// <summary>The inverse of SerializeWithModel(...); null for null, empty or unreadable data.</summary>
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
				// The cast gives null when the data decodes to a type that is not T. Bad base64
				// and protobuf read errors land in the catch and also give null.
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
	public string Nickname;
	[ProtoMember(2)]
	public string EditionId;
}

[ProtoContract]
public class RoundSettings
{
}
}
