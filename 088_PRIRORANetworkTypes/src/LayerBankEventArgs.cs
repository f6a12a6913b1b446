/*
 * Carries a layer id and a bank index, with value equality. Equality requires the exact same
 * runtime type, and layer ids are compared ordinally. A null layer id becomes empty, so LayerId is
 * non-null after either constructor.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class LayerBankEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public string LayerId { get; private set; }
        [DataMember]
        [ProtoMember(2)]
        public int BankIndex { get; private set; }
        public LayerBankEventArgs()
        {
            LayerId = string.Empty;
            // The default bank is 1, while the other constructor stores any int unchanged.
            BankIndex = 1;
        }

        public LayerBankEventArgs(string layerId, int bankIndex)
        {
            // Null becomes empty so that the string calls in Equals and GetHashCode have an
            // instance to work on.
            if (string.IsNullOrEmpty(layerId))
            {
                layerId = string.Empty;
            }
            LayerId = layerId;
            BankIndex = bankIndex;
        }

        public bool Equals(LayerBankEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Because of this exact type check, a subclass instance never equals a base instance,
            // even with identical fields.
            if (other.GetType() != GetType())
            {
                return false;
            }
            return BankIndex.Equals(other.BankIndex) && LayerId.Equals(other.LayerId, StringComparison.Ordinal);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as LayerBankEventArgs);
        }

        public override int GetHashCode()
        {
            // Convert.ToInt32 returns an int unchanged. For example, bank 1 flips the lowest bit
            // of the layer id's hash.
            return LayerId.GetHashCode() ^ Convert.ToInt32(BankIndex);
        }

        public override string ToString()
        {
            return string.Format("{0} Layer:{1}, Bank:{2}", base.ToString(), LayerId, BankIndex);
        }
    }
}
