/*
 * Reports, from server to client, the command type, the participating clients and whether the
 * command is still executing. It is serialised through DataContract and protobuf. It is built from
 * values, from another instance or by a deserialiser, and it compares by value, with the client
 * list compared element by element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes {
	#region Serialised Detail Description for Data Transfer
	/// <summary>
	/// This is the basic information about ongoing work or unfinished work that needs
	/// to be reported from the server back to the client that generated a command.
	/// </summary>
	[DataContract, ProtoContract(SkipConstructor = false, IgnoreListHandling = false, ImplicitFields = ImplicitFields.None)]
	public class CommandDetailsValueEventArgs : ValueEventArgs {
		/// <summary>
		/// Assigns the other instance's Clients reference, so both objects share the same list
		/// instance.
		/// </summary>
		public CommandDetailsValueEventArgs(CommandDetailsValueEventArgs other) {
			CmdType = other.CmdType;
			Clients = other.Clients;
			IsCmdExecuting = other.IsCmdExecuting;
		}

		public CommandDetailsValueEventArgs(CommandType type, IReadOnlyList<ClientParticipantData> clients, bool isCmdExecuting) {
			CmdType = type;
			Clients = clients;
			IsCmdExecuting = isCmdExecuting;
		}

		/// <summary>
		/// Starts Clients as an empty list, so Equals, GetHashCode and ToString have a list to read
		/// after plain construction.
		/// </summary>
		public CommandDetailsValueEventArgs() {
			Clients = new List<ClientParticipantData>();
		}

		[DataMember, ProtoMember(1)]
		public CommandType CmdType { get; private set; }
		[DataMember, ProtoMember(2)]
		public IReadOnlyList<ClientParticipantData> Clients { get; private set; }
		[DataMember, ProtoMember(3)]
		public bool IsCmdExecuting { get; private set; }

		public override bool Equals(object obj) { return this.Equals(obj as CommandDetailsValueEventArgs); }
		public bool Equals(CommandDetailsValueEventArgs other) {
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			if (other.GetType() != this.GetType()) return false;
			// SequenceEqual is order-sensitive and uses ClientParticipantData.Equals per element,
			// so the same clients in a different order are unequal.
			return this.CmdType.Equals(other.CmdType) && this.Clients.SequenceEqual(other.Clients) && this.IsCmdExecuting.Equals(other.IsCmdExecuting);
		}
		/// <summary>
		/// Only the client count enters the hash; two clients add 74, whatever they contain.
		/// </summary>
		public override int GetHashCode() { return this.CmdType.GetHashCode() ^ (this.Clients.Count * 37).GetHashCode() ^ this.IsCmdExecuting.GetHashCode(); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0} {1} [{2}]", this.CmdType, this.IsCmdExecuting, this.Clients.AsString(false, false, " ", null, null)); }
	}
	#endregion Serialised Detail Description for Data Transfer
}
