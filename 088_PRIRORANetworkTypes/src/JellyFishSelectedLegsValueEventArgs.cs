/*
 * Holds a pair of selected leg numbers, newest and oldest, and never changes after it is built.
 * ProcessSelection returns a new pair in which the chosen leg becomes newest and the previous
 * newest moves to oldest, so at most two legs are selected at once. Two instances are equal only
 * when they have the same runtime type and both numbers match.
 */
namespace PRIRORA.NetworkTypes
{
    using System.Runtime.Serialization;
    using ProtoBuf;

    [ProtoContract]
    [DataContract]
    public class JellyfishSelectedLegsValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public int NewestSelectedLegNum { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public int OldestSelectedLegNum { get; private set; }

        private JellyfishSelectedLegsValueEventArgs()
        {
        }

        /// <summary>
        /// Example with (newest 3, oldest 1): selecting 5 gives (5, 3) and leg 1 drops out.
        /// Selecting 3 gives (3, 1), unchanged. Selecting 1 gives (1, 3), which swaps the two.
        /// </summary>
        public JellyfishSelectedLegsValueEventArgs ProcessSelection(int legNum)
        {
            if (legNum == NewestSelectedLegNum)
                return new JellyfishSelectedLegsValueEventArgs(legNum, OldestSelectedLegNum);
            else
                return new JellyfishSelectedLegsValueEventArgs(legNum, NewestSelectedLegNum);
        }

        public bool IsSelected(int legNum)
        {
            return legNum == NewestSelectedLegNum || legNum == OldestSelectedLegNum;
        }

        public JellyfishSelectedLegsValueEventArgs(int newestSelectedLegNum, int oldestSelectedLegNum)
        {
            NewestSelectedLegNum = newestSelectedLegNum;
            OldestSelectedLegNum = oldestSelectedLegNum;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as JellyfishSelectedLegsValueEventArgs);
        }

        protected bool Equals(JellyfishSelectedLegsValueEventArgs other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            if (other.GetType() != this.GetType())
                return false;

            return NewestSelectedLegNum == other.NewestSelectedLegNum && OldestSelectedLegNum == other.OldestSelectedLegNum;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so the order of the pair matters: (2, 1)
            // hashes to 794 ^ 1 = 795, but (1, 2) hashes to 397 ^ 2 = 399.
            return NewestSelectedLegNum * 397 ^ OldestSelectedLegNum;
        }
    }
}
