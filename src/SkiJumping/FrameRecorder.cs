/*
 * Keeps a protobuf-serializable log of per-frame physics values (position, velocity and phi) and
 * compares a later run against it. RecordFrame appends one FrameState per call. VerifyFrame looks
 * a frame up by its position in that list, so frames must be recorded in order starting at 1 for
 * the lookup to hit the matching entry. Mismatches are written to the error log rather than
 * thrown.
 */
namespace SkiJumping
{
    using global::b;
    using global::B;
    using global::C;
    using ProtoBuf;
    using ProtoBuf.Meta;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [ProtoContract]
    public class FrameRecorder
    {
        /// <summary>
        /// Serialized under tag 1; VerifyFrame reads entry frame-1 for frame n.
        /// </summary>
        [ProtoMember(1)]
        private List<FrameState> points = new List<FrameState>();

        public FrameRecorder()
        {
        }

        public void RecordFrame(int frame, float positionX, float positionY, float velocity, float phi)
        {
            FrameState item = new FrameState(frame, positionX, positionY, velocity, phi);
            this.points.Add(item);
        }

        /// <summary>
        /// Returns true only when all four values equal the recorded ones exactly; plain float
        /// equality is used, so any divergence in the arithmetic fails the check.
        /// </summary>
        public bool VerifyFrame(int frame, float positionX, float positionY, float velocity, float phi)
        {
            // Frame 0 has no slot in the 1-based lookup, so it is logged and accepted.
            if (frame == 0)
            {
                DebugLog.Log("frame == 0", null);
                return true;
            }
            // Frames past the recorded count pass unchecked, so an empty log accepts every
            // frame.
            if (frame > this.points.Count)
            {
                return true;
            }
            FrameState point = this.points[frame - 1];
            // A frame-number mismatch is only logged; it does not change the return value.
            if (frame != point.FrameNumber)
            {
                DebugLog.LogError("frame numbers do not match " + frame + " - " + point.FrameNumber, null);
            }
            if (point.PositionX != positionX)
            {
                DebugLog.LogError("X " + positionX + " is not " + point.PositionX, null);
            }
            if (point.PositionY != positionY)
            {
                DebugLog.LogError("Y " + positionY + " is not " + point.PositionY, null);
            }
            if (point.Velocity != velocity)
            {
                DebugLog.LogError("V " + velocity + " is not " + point.Velocity, null);
            }
            if (point.Phi != phi)
            {
                DebugLog.LogError("Phi " + phi + " is not " + point.Phi, null);
            }
            return (((point.PositionX == positionX) && (point.PositionY == positionY)) && (point.Velocity == velocity)) && (point.Phi == phi);
        }

        /// <summary>
        /// Logs the frame numbers of at most the first ten recorded entries, fewer if the log is
        /// shorter.
        /// </summary>
        public void LogFrames()
        {
            int num = 0;
            while (num < 10 && num < this.points.Count)
            {
                DebugLog.Log("frame " + this.points[num].FrameNumber, null);
                num++;
            }
        }

        /// <summary>
        /// Tags 1 to 5 fix the wire layout (frame, X, Y, velocity, phi); renumbering them breaks
        /// reading logs already saved.
        /// </summary>
        [ProtoContract]
        internal class FrameState
        {
            [ProtoMember(1)]
            public int FrameNumber;
            [ProtoMember(5)]
            public float Phi;
            [ProtoMember(4)]
            public float Velocity;
            [ProtoMember(2)]
            public float PositionX;
            [ProtoMember(3)]
            public float PositionY;

            /// <summary>
            /// The parameterless constructor lets protobuf-net create instances when deserializing.
            /// </summary>
            public FrameState()
            {
            }

            public FrameState(int frame, float positionX, float positionY, float velocity, float phi)
            {
                this.FrameNumber = frame;
                this.PositionX = positionX;
                this.PositionY = positionY;
                this.Velocity = velocity;
                this.Phi = phi;
            }
        }
    }
}
