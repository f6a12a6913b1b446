/*
 * Carries a list of integers as a serializable value payload. Protobuf writes the private list
 * field directly, and the derived regularity type is encoded through this contract under tag 100.
 * Equality needs the same runtime type and the same elements in the same order, and the hash
 * follows the elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract, ProtoInclude(100, typeof(RegularityIntListValueEventArgs))]
    public class IntListValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        private List<int> m_IntListValue;

        public IntListValueEventArgs(List<int> intListValue)
        {
            m_IntListValue = intListValue;
        }

        public IntListValueEventArgs()
        {
            m_IntListValue = new List<int>();
        }

        public List<int> IntListValue 
        {
            get { return m_IntListValue; }
        }

        public override string ToString()
        {
            // Elements are joined with ", " here, while ToDisplayString separates them with single
            // spaces.
            return base.ToString() + " " + string.Join(", ", IntListValue);
        }

        public override string ToDisplayString()
        {
            var sb = new StringBuilder();
            foreach (var i in IntListValue)
            {
                // Each number is followed by a space, so [1, 2] becomes "1 2 " with a trailing
                // space.
                sb.Append(i).Append(" ");
            }

            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IntListValueEventArgs);
        }

        protected bool Equals(IntListValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (other == this)
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            // A count mismatch exits early, before the ordered element-by-element comparison.
            if (other.IntListValue.Count != IntListValue.Count)
            {
                return false;
            }

            return IntListValue.SequenceEqual(other.IntListValue);
        }

        public override int GetHashCode()
        {
            return IntListValue.GetHashCodeOfEnumerable();
        }
    }
}
