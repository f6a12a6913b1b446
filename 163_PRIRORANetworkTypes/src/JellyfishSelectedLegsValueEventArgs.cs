/*
 * Holds a pair of selected leg numbers and derives the next pair when a leg is picked. The pair is
 * serializable by both DataContract and protobuf. Instances never change after construction:
 * ProcessSelection returns a new object that keeps at most the two most recent picks. Equality and
 * hashing compare both numbers and the exact runtime type.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class JellyfishSelectedLegsValueEventArgs : ValueEventArgs
    {
        private JellyfishSelectedLegsValueEventArgs()
        {

        }

        public JellyfishSelectedLegsValueEventArgs(int newestSelectedLegNum, int oldestSelectedLegNum)
        {
            NewestSelectedLegNum = newestSelectedLegNum;
            OldestSelectedLegNum = oldestSelectedLegNum;
        }

        [DataMember]
        [ProtoMember(1)]
        public int NewestSelectedLegNum { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public int OldestSelectedLegNum { get; private set; }

        /// <summary>
        /// A new leg becomes newest and the previous newest becomes oldest, dropping the old
        /// oldest. With (3,5), picking 7 gives (7,3), picking 3 keeps (3,5), and picking 5 gives
        /// (5,3).
        /// </summary>
        public JellyfishSelectedLegsValueEventArgs ProcessSelection(int legNum)
        {
            if (legNum == NewestSelectedLegNum)
            {
                return new JellyfishSelectedLegsValueEventArgs(legNum, OldestSelectedLegNum);
            }
            else
            {
                return new JellyfishSelectedLegsValueEventArgs(legNum, NewestSelectedLegNum);
            }
        }

        public bool IsSelected(int legNum)
        {
            return (legNum == NewestSelectedLegNum || legNum == OldestSelectedLegNum);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as JellyfishSelectedLegsValueEventArgs);
        }

        protected bool Equals(JellyfishSelectedLegsValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if ((object)other == (object)this)
            {
                return true;
            }

            // Instances of a derived type never equal instances of this type, even with the same
            // numbers.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            return NewestSelectedLegNum == other.NewestSelectedLegNum && OldestSelectedLegNum == other.OldestSelectedLegNum;
        }

        public override int GetHashCode()
        {
            // Scaling the newest number before the XOR means swapped pairs like (1,2) and (2,1)
            // hash to 795 and 399.
            return NewestSelectedLegNum * 397 ^ OldestSelectedLegNum;
        }
    }
}
