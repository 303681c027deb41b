/*
 * Holds the outcome and recorded input of one jump in protobuf form: score components, wind, jump
 * force, start frame, the input timeline and a frame log. SkiJumperController fills it during a
 * live jump and reads it back to replay one.
 */
namespace SkiJumping
{
    using C;
    using global::B;
    using ProtoBuf;

    [ProtoContract]
    public class JumpData
    {
        [ProtoMember(11)]
        public bool BeginnerControls = false;
        /// <summary>
        /// SkiJumperController stores the distance and both score parts here in thousandths, e.g.
        /// 125.5 m as 125500.
        /// </summary>
        [ProtoMember(2)]
        public int FinaleJumpDistance = 0;
        [ProtoMember(3)]
        public int FinalScore = 0;
        [ProtoMember(7)]
        public int JumpForce = 0;
        [ProtoMember(8)]
        public int JumpPosition = 0;
        /// <summary>
        /// Time.frameCount at the start of a live jump; it also feeds the wind seed, so replays
        /// need the saved value.
        /// </summary>
        [ProtoMember(13)]
        public int StartFrame = 0;
        [ProtoMember(9)]
        public int LandingPoints = 0;
        [ProtoMember(10)]
        public int LandingTelemarkPoints = 0;
        [ProtoMember(5)]
        public int ScoreJudges = 0;
        [ProtoMember(4)]
        public int ScoreJumpDistance = 0;
        [ProtoMember(6)]
        public int WindForce = 0;
        [ProtoMember(12)]
        public FrameRecorder FrameLog = new FrameRecorder();
        [ProtoMember(1)]
        public InputRecorder Timeline = new InputRecorder();

        public JumpData()
        {
        }

        public override string ToString()
        {
            string str = "OneJump:";
            str = str + " FinaleJumpDistance=" + this.FinaleJumpDistance;
            str = str + " FinalScore=" + this.FinalScore;
            str = str + " ScoreJumpDistance=" + this.ScoreJumpDistance;
            str = str + " ScoreJudges=" + this.ScoreJudges;
            str = str + " WindForce=" + this.WindForce;
            str = str + " JumpForce=" + this.JumpForce;
            str = str + " JumpPosition=" + this.JumpPosition;
            str = str + " LandingPoints=" + this.LandingPoints;
            return (str + " LandingTelemarkPoints=" + this.LandingTelemarkPoints);
        }

        /// <summary>
        /// Clears the timeline and zeroes the score fields; BeginnerControls, StartFrame and
        /// FrameLog keep their values.
        /// </summary>
        public void ResetValues()
        {
            this.Timeline.Clear();
            this.FinaleJumpDistance = 0;
            this.FinalScore = 0;
            this.ScoreJumpDistance = 0;
            this.ScoreJudges = 0;
            this.WindForce = 0;
            this.JumpForce = 0;
            this.JumpPosition = 0;
            this.LandingPoints = 0;
            this.LandingTelemarkPoints = 0;
        }
    }
}
