/*
 * Carries an ordered list of KeyCommand values as an event argument, serialized as protobuf field
 * 1 and as a DataContract member. Equality requires the same runtime type and the same commands in
 * the same order. The hash code folds the element hashes in list order, so it follows the same
 * ordering. ToDisplayString joins the text of each command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
    [ProtoBuf.ProtoContract]
    [DataContract]
    public class KeyCommandValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Starting with an empty list lets Count and enumeration work on a default-constructed
        /// instance.
        /// </summary>
        public KeyCommandValueEventArgs()
        {
            KeyCommandArrayValue = new List<KeyCommand>();
        }

        public KeyCommandValueEventArgs(List<KeyCommand> keyCommandArrayValue)
        {
            KeyCommandArrayValue = keyCommandArrayValue;
        }

        /// <summary>
        /// Only the list reference is copied, so both instances share and change the same list.
        /// </summary>
        public KeyCommandValueEventArgs(KeyCommandValueEventArgs e)
        {
            KeyCommandArrayValue = e.KeyCommandArrayValue;
        }

        [ProtoBuf.ProtoMember(1)]
        [DataMember]
        public List<KeyCommand> KeyCommandArrayValue { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as KeyCommandValueEventArgs);
        }

        protected bool Equals(KeyCommandValueEventArgs other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            // The exact runtime type must match, so a subclass instance never equals a base
            // instance, even when the lists match.
            if (other.GetType() != GetType())
                return false;

            if (other.KeyCommandArrayValue.Count != KeyCommandArrayValue.Count )
                return false;

            for(var i = 0; i < KeyCommandArrayValue.Count; i++ )
            {
                // The static object.Equals treats two null entries as equal and otherwise calls
                // KeyCommand's Equals(object).
                if (!Equals(KeyCommandArrayValue[i], other.KeyCommandArrayValue[i]))
                    return false;
            }

            return true;
        }

        public override string ToString()
        {
            return base.ToString() + " " + KeyCommandArrayValue;
        }

        public override string ToDisplayString()
        {
            var result = new StringBuilder();
            foreach (var value in KeyCommandArrayValue)
            {
                // Each command is followed by a space, so the result ends with one, and an empty
                // list gives an empty string.
                result.Append(value).Append(" ");
            }

            return result.ToString();
        }

        public override int GetHashCode()
        {
            var hashCode = 0;
            if (KeyCommandArrayValue != null)
            {
                foreach (var value in KeyCommandArrayValue)
                {
                    var valueHashCode = value.GetHashCode();

                    unchecked
                    {
                        // Multiplying before XOR makes the hash depend on order: element hashes 1
                        // then 2 give (0*397 ^ 1)*397 ^ 2 = 399. The unchecked block lets the
                        // product wrap around on overflow.
                        hashCode = (hashCode * 397) ^ valueHashCode;
                    }
                }


            }
            return hashCode;
        }
    }
}
