/*
 * Carries a selected layer, layer option and bank, plus a BankChange flag, with value equality
 * over all four. Only the first three are serialized, so BankChange is false in any copy rebuilt
 * by a serializer. Such a copy does not equal an original whose flag was true.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
	[DataContract]
	[ProtoContract]
	public class UfPageSelectionValueEventArgs : ValueEventArgs, IEquatable<UfPageSelectionValueEventArgs>
	{
		[DataMember]
		[ProtoMember(1)]
		public int SelectedLayer { get; private set; }

		[DataMember]
		[ProtoMember(2)]
		public LayerOption SelectedLayerOption { get; private set; }

		[DataMember]
		[ProtoMember(3)]
		public int SelectedBank { get; private set; }

		public bool BankChange { get; private set; }

		public UfPageSelectionValueEventArgs()
		{
		}

		public UfPageSelectionValueEventArgs(int selectedLayer, LayerOption selectedLayerOption, int selectedBank, bool bankChange = false)
		{
			SelectedLayer = selectedLayer;
			SelectedLayerOption = selectedLayerOption;
			SelectedBank = selectedBank;
			BankChange = bankChange;
		}

		public override string ToString()
		{
			return $"[SelectedLayer {SelectedLayer}], [SelectedLayerOption {SelectedLayerOption}], [SelectedBank {SelectedBank}], [BankChange {BankChange}]";
		}

        public bool Equals(UfPageSelectionValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return 
                SelectedLayer == other.SelectedLayer &&
                SelectedLayerOption == other.SelectedLayerOption &&
                SelectedBank == other.SelectedBank &&
                BankChange == other.BankChange;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if(ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, while the typed Equals accepts a subclass instance.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((UfPageSelectionValueEventArgs) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap instead of throwing in a checked build.
            unchecked
            {
                // Multiplies by 397 before each XOR; for layer 1, an option of value 0, bank 2 and
                // BankChange false (hash 0): 397 ^ 0 = 397, 397*397 = 157609, ^ 2 = 157611, *397 =
                // 62571567, ^ 0 = 62571567.
                var hashCode = SelectedLayer;
                hashCode = (hashCode*397) ^ (int) SelectedLayerOption;
                hashCode = (hashCode*397) ^ SelectedBank;
                hashCode = (hashCode*397) ^ BankChange.GetHashCode();
                return hashCode;
            }
        }
    }
}
