/*
 * Records input events and position checkpoints per physics frame in two lists that protobuf
 * serializes. For replay, each read moves a forward-only cursor past earlier frames and returns
 * the entry at the requested frame. Frames must therefore be read in increasing order, unless the
 * cursors are set back through SetEventCursor or SetCheckpointCursor. Clear empties both lists and
 * rewinds both cursors.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace C
{
/// <summary>
/// Input timeline of one jump (events by physics frame) and its position checkpoints; each has a
/// read cursor for replay.
/// </summary>
[ProtoContract]
public class InputRecorder
{
	[ProtoMember(1)]
	private List<InputEvent> events = new List<InputEvent>();
	[ProtoMember(2)]
	private List<Checkpoint> checkpoints = new List<Checkpoint>();
	/// <summary>
	/// Not serialized, so both cursors start at 0 after deserialization.
	/// </summary>
	private int eventCursor;
	private int checkpointCursor;

	/// <summary>
	/// Appends the event; reading assumes frames are recorded in non-decreasing order.
	/// </summary>
	public void RecordEvent(int frame, int control, float value)
	{
		events.Add(new InputEvent { Frame = frame, Control = control, Value = value });
	}

	/// <summary>Next event recorded for exactly this frame; false when there is none left.</summary>
	public bool ReadEvent(int frame, out int control, out float value)
	{
		// With events at frames 3, 3 and 5, two ReadEvent(3) calls return both frame-3 events and
		// a third returns false. ReadEvent(4) then returns false, and ReadEvent(5) returns the
		// last event. A frame with several events needs repeated calls until false.
		while (eventCursor < events.Count && events[eventCursor].Frame < frame)
		{
			eventCursor++;
		}
		if (eventCursor < events.Count && events[eventCursor].Frame == frame)
		{
			InputEvent e = events[eventCursor++];
			control = e.Control;
			value = e.Value;
			return true;
		}
		// On a miss the outputs are zero and the cursor stays on the next later entry.
		control = 0;
		value = 0f;
		return false;
	}

	public void RecordCheckpoint(int frame, PositionTrack pos)
	{
		checkpoints.Add(new Checkpoint { Frame = frame, X = pos.X, Y = pos.Y, Z = pos.Z });
	}

	public bool ReadCheckpoint(int frame, out PositionTrack pos)
	{
		while (checkpointCursor < checkpoints.Count && checkpoints[checkpointCursor].Frame < frame)
		{
			checkpointCursor++;
		}
		if (checkpointCursor < checkpoints.Count && checkpoints[checkpointCursor].Frame == frame)
		{
			Checkpoint c = checkpoints[checkpointCursor++];
			pos = new PositionTrack { X = c.X, Y = c.Y, Z = c.Z };
			return true;
		}
		// On a miss the position is the default value.
		pos = default(PositionTrack);
		return false;
	}

	public void SetEventCursor(int index)
	{
		eventCursor = index;
	}

	public void SetCheckpointCursor(int index)
	{
		checkpointCursor = index;
	}

	public void Clear()
	{
		events.Clear();
		checkpoints.Clear();
		eventCursor = checkpointCursor = 0;
	}

	[ProtoContract]
	internal class InputEvent
	{
		[ProtoMember(1)]
		public int Frame;
		[ProtoMember(2)]
		public int Control;
		[ProtoMember(3)]
		public float Value;
	}

	[ProtoContract]
	internal class Checkpoint
	{
		[ProtoMember(1)]
		public int Frame;
		[ProtoMember(2)]
		public float X;
		[ProtoMember(3)]
		public float Y;
		[ProtoMember(4)]
		public float Z;
	}
}
}
