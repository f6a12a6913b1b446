/*
 * Progress report holding a percentage, an info text and a popup flag, serialised by DataContract
 * only.
 */
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes {
	[DataContract]
	public class ProjectUIStatusEventArgs : ValueEventArgs {
		/// <summary>
		/// InfoString starts empty rather than null.
		/// </summary>
		public ProjectUIStatusEventArgs() {
			InfoString = "";
		}

		[DataMember]
		public int ProgressPercent { get; set; }
		[DataMember]
		public string InfoString { get; set; }
		[DataMember]
		public bool UserPopupNeeded { get; set; }

		public override string ToString() {
			return $"InfoStr={InfoString} Prog={ProgressPercent} Popup={UserPopupNeeded}";
		}
	}
}
