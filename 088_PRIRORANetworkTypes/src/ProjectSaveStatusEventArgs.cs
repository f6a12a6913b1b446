using System;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes {
	/// <summary>
	/// This is fired from the client on every poll and can be used by the server to
	/// determine if the client is in the process of saving any part of its state.
	/// </summary>
	[DataContract, ProtoContract(SkipConstructor = false, IgnoreListHandling = false, ImplicitFields = ImplicitFields.None)]
	public class ProjectSaveStatusEventArgs : ValueEventArgs {
		/// <summary>
		/// Sent on every client poll, so it is kept to a single status value.
		/// </summary>
		public ProjectSaveStatusEventArgs(SaveStatus saveStatus) {
			CurrentSaveStatus = saveStatus;
		}

		public ProjectSaveStatusEventArgs() { }
		public ProjectSaveStatusEventArgs(ProjectSaveStatusEventArgs other) {
			CurrentSaveStatus = other.CurrentSaveStatus;
		}

		[DataMember, ProtoMember(1)]
		public SaveStatus CurrentSaveStatus { get; private set; }

		public override bool Equals(object obj) { return Equals(obj as ProjectSaveStatusEventArgs); }
		public bool Equals(ProjectSaveStatusEventArgs other) {
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			if (other.GetType() != GetType()) return false;
			return CurrentSaveStatus.Equals(other.CurrentSaveStatus);
		}
		public override int GetHashCode() { return CurrentSaveStatus.GetHashCode(); }
		/// <summary>
		/// Falls back to an empty string when the status has no description.
		/// </summary>
		public override string ToString() { return CurrentSaveStatus.ToDescription() ?? ""; }
	}
}
