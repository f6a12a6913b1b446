/*
 * Describes one client taking part in a command: its component type, slot index, IP address,
 * network group and machine name. It is serialised through both DataContract and protobuf with
 * fixed member numbers. It is filled either by the five-argument constructor or by a deserialiser
 * through the private setters, and it compares by value.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
	/// <summary>
	/// Auto-properties have private setters so that deserialisers can populate them.
	/// </summary>
	[DataContract, ProtoContract(SkipConstructor = false, IgnoreListHandling = false, ImplicitFields = ImplicitFields.None)]
	public class ClientParticipantData {
		/// <summary>
		/// With SkipConstructor = false, protobuf-net runs this constructor before it sets the
		/// members, so every property starts at its default.
		/// </summary>
		public ClientParticipantData() { }

		public ClientParticipantData(ComponentType appComponentType, int index, string ipAddress, string networkGroupName, string machineName) : this() {
			AppComponentType = appComponentType;
			Index = index;
			IpAddress = ipAddress;
			NetworkGroupName = networkGroupName;
			MachineName = machineName;
		}

		/// <summary>
		/// The ProtoMember numbers identify each field on the wire, so changing them breaks
		/// exchange with any peer that uses the current numbers.
		/// </summary>
		[DataMember, ProtoMember(1)]
		public ComponentType AppComponentType { get; private set; }
		[DataMember, ProtoMember(2)]
		public string IpAddress { get; private set; }
		[DataMember, ProtoMember(3)]
		public string MachineName { get; private set; }
		[DataMember, ProtoMember(4)]
		public int Index { get; private set; }
		[DataMember, ProtoMember(5)]
		public string NetworkGroupName { get; private set; }

		public override bool Equals(object obj) { return this.Equals(obj as ClientParticipantData); }
		public bool Equals(ClientParticipantData other) {
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			if (other.GetType() != this.GetType()) return false;
			// Matches need an equal component type and Index plus ordinal, case-sensitive string
			// equality; an IpAddress that is null on both sides matches, but null on one side only
			// does not.
			return this.AppComponentType.Equals(other.AppComponentType) && (this.IpAddress == null == (other.IpAddress == null) && (this.IpAddress == null || this.IpAddress.Equals(other.IpAddress, StringComparison.Ordinal)) && (this.MachineName.Equals(other.MachineName, StringComparison.Ordinal) && this.Index.Equals(other.Index) && this.NetworkGroupName.Equals(other.NetworkGroupName, StringComparison.Ordinal)));
		}
		/// <summary>
		/// Multiplication binds tighter than ^, so this is (type × IP hash) XOR (group hash ×
		/// Index); leaving MachineName out still gives equal objects equal hashes.
		/// </summary>
		public override int GetHashCode() { return (int)this.AppComponentType * (this.IpAddress?.GetHashCode() ?? 0) ^ (this.NetworkGroupName?.GetHashCode() ?? 0) * this.Index; }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0} {1}", this.AppComponentType, this.IpAddress); }
	}
}
