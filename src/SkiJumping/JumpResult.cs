/*
 * Accumulates the jumps of one competitor's round and derives the round's total score and best
 * distance from them. AddJump recomputes both from scratch on every call, either by taking the
 * latest jump or by summing the best ones. Serialize and TryLoad share one protobuf model that
 * registers JumpResult and JumperAppearance as subtypes.
 */
using System;
using System.Collections.Generic;
using c;
using ProtoBuf;
using ProtoBuf.Meta;
using B;

namespace SkiJumping
{
[ProtoContract]
public class JumpResult : JumpRoundBase
{
	/// <summary>
	/// Subtype tag for JumpResult under JumpRoundBase in CreateModel.
	/// </summary>
	private const int TYPE = 10;

	[ProtoMember(3)]
	public int FinalScore;
	/// <summary>
	/// Not serialized; counts jumps added, and the controller also advances it in replay to pick
	/// the next recorded jump.
	/// </summary>
	public int JumpCount;
	[ProtoMember(2)]
	public int FinaleDistance;
	[ProtoMember(1)]
	public List<JumpData> Jumps = new List<JumpData>(10);

    public int RequiredJumps = 4;
    public int ScoringJumps = 3;

	public JumpResult() {}

	public JumpResult(JumpRoundBase.DataType type, int i, Competitor competitor, JumperAppearance appearance, int revision) : base(type, i, competitor, appearance)
	{
		PhysicsRevision = revision;
	}

	public override void Reset() {
		base.Reset();

		Jumps.Clear();
		JumpCount = 0;
	}

	public override string Serialize() {
		return this.SerializeWithModel(this, CreateModel());
	}

	public override String ToString() {
		return base.ToString() + " Jumps=" + Jumps.Count;
	}

	public void AddJump(JumpData oneJump) {
		Jumps.Add(oneJump);
		JumpCount++;


		FinalScore = 0;
		FinaleDistance = 0;

		// In a training or qualifying round, the round result is simply the latest jump.
		if(RoundType == (int)DataType.TRAINING || RoundType == (int)DataType.QUALIFYING)
		{
			FinalScore = oneJump.FinalScore;
			FinaleDistance = oneJump.FinaleJumpDistance;
			return;
		}
		// With the default 4 required and 3 scoring jumps this branch drops the single lowest
		// score, but only once exactly RequiredJumps are stored; with fewer, every jump counts.
		// Example: 100, 90, 120, 80 gives 310.
		if(RequiredJumps - ScoringJumps==1)
		{
			// find lowest score jump in set of X jumps
			int	lowestScorePoint = -1;
			if (Jumps.Count == RequiredJumps)
			{
				lowestScorePoint = 0;
				int	lowestScore = Jumps[0].FinalScore;
				for (int j = 1; j < Jumps.Count; j++)
				{
					if (Jumps[j].FinalScore < lowestScore)
					{
						lowestScorePoint = j;
						lowestScore = Jumps[j].FinalScore;
					}
				}
			}

			for (int i = 0; i < Jumps.Count; i++)
			{
				if (lowestScorePoint >= 0 && i == lowestScorePoint)
				{
					continue;
				}
				JumpData jump = Jumps[i];
				if (jump != null)
				{
					if (jump.FinaleJumpDistance > FinaleDistance)
					{
                        FinaleDistance = jump.FinaleJumpDistance;
					}
					FinalScore += jump.FinalScore;
					DebugLog.LogWarning(LogCat.PHYSICS, "adding to final score: " + jump.FinalScore +" new score = " + FinalScore);
				}
			}
		}
		else
		{
			// sort jump scores, 
			SortedList<int, JumpData> sortedJumpScores = new SortedList<int, JumpData>(Jumps.Count, new DescendingIntComparer());
			// The comparer never returns 0, so equal scores do not collide as keys; it orders
			// ascending, so the loop below reads from the end to take the highest ScoringJumps
			// scores.
			foreach(JumpData jump in Jumps)
				sortedJumpScores.Add(jump.FinalScore, jump);
			
			for (int i = 0; i < ScoringJumps && i < sortedJumpScores.Count; i++)
			{
				JumpData jump = sortedJumpScores.Values[sortedJumpScores.Count - (i + 1)];
				if (jump != null)
				{
					if (jump.FinaleJumpDistance > FinaleDistance)
					{
                        FinaleDistance = jump.FinaleJumpDistance;
					}
					FinalScore += jump.FinalScore;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns false when the buffer yields no object; the model must match the one Serialize uses
	/// so subtype tags agree.
	/// </summary>
	public static bool TryLoad(String buffer, out JumpResult jumpResult) {
		jumpResult = JumpRoundBase.CreateFromModel<JumpResult>(buffer, CreateModel());
		return jumpResult != null;
	}

	public JumpData GetJump(int i)
	{
		return Jumps[i];
	}

	
	private static RuntimeTypeModel CreateModel() {
		RuntimeTypeModel model = TypeModel.Create();
		model[typeof(JumpRoundBase)].AddSubType(TYPE, typeof(JumpResult));
		model[typeof(RoundSettings)].AddSubType(1, typeof(JumperAppearance));
		return model;
	}

    public class DescendingIntComparer : IComparer<int>
    {
        public DescendingIntComparer()
        {
        }

        public int Compare(int num1, int num2)
        {
            int num;
            if (num1 < num2)
            {
                num = -1;
            }
            else
            {
                num = 1;
            }
            return num;
        }
    }
}
}
