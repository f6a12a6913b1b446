/*
 * Carries the client's report on one project item: name, file name, item type, modification status
 * and major version. It is serialised by DataContract and protobuf. ClientTagName is not a
 * constructor argument; it is filled afterwards through SetClientTagName, and it stays null until
 * then.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes {
	/// <summary>
	/// Events raised on the Client and sent to the server to let it know the 
	/// disposition of command requests assigned to it earlier.
	/// </summary>
	[DataContract, ProtoContract(SkipConstructor = false, IgnoreListHandling = false, ImplicitFields = ImplicitFields.None)]
	public class ItemStatusData {
		#region Construction

		/// <summary>
		/// ClientTagName is left null here, so call SetClientTagName before the tag is needed.
		/// </summary>
		public ItemStatusData(string itemName, string itemFileName, ProjectItemType itemType, ModificationStatus modStatus, int majorVersion) {
			ItemName = itemName;
			ItemFileName = itemFileName;
			ItemType = itemType;
			ModStatus = modStatus;
			MajorVersionNumber = majorVersion;
		}

		// Deserialisation constructor 
		protected ItemStatusData() {
		}

		#endregion

		#region Properties

		[DataMember, ProtoMember(1)]
		public string ClientTagName { get; private set; }
		[DataMember, ProtoMember(2)]
		public string ItemName { get; private set; }
		[DataMember, ProtoMember(3)]
		public string ItemFileName { get; private set; }
		[DataMember, ProtoMember(4)]
		public ProjectItemType ItemType { get; private set; }
		[DataMember, ProtoMember(5)]
		public ModificationStatus ModStatus { get; private set; }
		[DataMember, ProtoMember(6)]
		public int MajorVersionNumber { get; private set; }

		#endregion
		
		#region Methods

		/// <summary>
		/// This is the only way to change ClientTagName after construction, apart from
		/// deserialisation.
		/// </summary>
		public void SetClientTagName(string name) { ClientTagName = name; }

		/// <summary>
		/// string.Format prints a null ClientTagName or ItemName as empty text.
		/// </summary>
		public override string ToString() {
			return string.Format("Client={0} Name={1} FileName={2} Type={3} ModStatus={4} Ver={5}",
				this.ClientTagName, this.ItemName, this.ItemFileName, this.ItemType, this.ModStatus,
				this.MajorVersionNumber);
		}

		#endregion
	}
}
