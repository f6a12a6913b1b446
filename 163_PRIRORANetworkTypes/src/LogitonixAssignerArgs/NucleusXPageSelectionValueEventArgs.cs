/*
 * Carries a page selection of layer, layer option and soft key bank as event arguments that can be
 * serialized through both DataContract and protobuf-net, plus a SoftKeyBankChange flag. Equality
 * and hashing compare all four properties by value.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes.LogitonixAssignerArgs;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
	[DataContract]
	[ProtoContract]
	public class NucleusXPageSelectionValueEventArgs : ValueEventArgs, System.IEquatable<NucleusXPageSelectionValueEventArgs>
	{
		/// <summary>
		/// Parameterless constructor lets protobuf-net create an instance before it fills in the
		/// members.
		/// </summary>
		public NucleusXPageSelectionValueEventArgs() { }

		public NucleusXPageSelectionValueEventArgs(int selectedLayer, LayerOption selectedLayerOption, int selectedSoftKeyBank, bool softKeyBankChange = false)
		{
			SelectedLayer = selectedLayer;
			SelectedLayerOption = selectedLayerOption;
			SelectedSoftKeyBank = selectedSoftKeyBank;
			SoftKeyBankChange = softKeyBankChange;
		}

		/// <summary>
		/// Protobuf tags 1 to 3 identify these fields on the wire, so renumbering them breaks data
		/// that is already encoded.
		/// </summary>
		[ProtoMember(1)]
		[DataMember] public int SelectedLayer { get; set; }

		[DataMember] [ProtoMember(2)] public LayerOption SelectedLayerOption { get; set; }

		[ProtoMember(3)]
		[DataMember] public int SelectedSoftKeyBank { get; set; }
		/// <summary>
		/// Has neither DataMember nor ProtoMember, so neither serializer carries it and a
		/// deserialized instance holds false. It still takes part in Equals and GetHashCode.
		/// </summary>
		public bool SoftKeyBankChange { get; set; }

		public override string ToString()
		{
			return string.Format($"[SelectedLayer {SelectedLayer}], [SelectedLayerOption {SelectedLayerOption}], [SelectedSoftKeyBank {SelectedSoftKeyBank}], [SoftKeyBankChange {SoftKeyBankChange}]");
		}

		public bool Equals(NucleusXPageSelectionValueEventArgs other)
		{
			if (other is null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			return (SelectedLayer == other.SelectedLayer
					&& SelectedLayerOption == other.SelectedLayerOption
					&& SelectedSoftKeyBank == other.SelectedSoftKeyBank
					&& SoftKeyBankChange == other.SoftKeyBankChange);
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// An exact type check means a derived-type instance never equals this one, even when
			// all properties match.
			if (obj.GetType() != GetType())
				return false;

			return Equals((NucleusXPageSelectionValueEventArgs)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = SelectedLayer;
				// Each step multiplies the running hash by 397 and XORs in the next field,
				// wrapping on overflow.
				hashCode = (hashCode * 397) ^ (int)SelectedLayerOption;
				hashCode = (hashCode * 397) ^ SelectedSoftKeyBank;
				hashCode = (hashCode * 397) ^ SoftKeyBankChange.GetHashCode();
				return hashCode;
			}
		}
	}
}
