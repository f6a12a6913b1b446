using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
	/// <summary>
	/// Communication messages which are derivatives from FileNavigatorAssignerArgs are
	/// typically dispatched from the Client to the Server Side Control Application. This can be executed against the 
	/// IFileNavigatorDataClient instance of the Client supplied with our FileNavigatorArgs.IFileNavigationPathProvider
	/// instance to determine which command is being asked for and which path they originated from. Some extended versions
	/// may also carry information that is semanticaly valuable across the network.
	/// </summary>
	[DataContract,ProtoContract(SkipConstructor = false,IgnoreListHandling = false,ImplicitFields = ImplicitFields.None)]
	public class ProjectNavigatorAssignerArgs : FileNavigatorAssignerArgs {
		/// <summary>
		/// Field numbers are local to this type; the base class's protobuf fields must not clash
		/// with them when inherited.
		/// </summary>
		[DataMember,ProtoMember(1)]
		public DirItem CurrentProject { get; set; }
			
		[DataMember,ProtoMember(2)]
		public bool CurrentProjectValid { get; set; }
			
		[DataMember,ProtoMember(3)]
		public bool CurrentProjectIsTemplate { get; set; }

		public ProjectNavigatorAssignerArgs() { }
        
		/// <summary>
		/// CurrentProjectIsTemplate is not included in the text.
		/// </summary>
		public override string ToString() {
			return
				base.ToString() + " CurProject='"+CurrentProject+"'"
			                    + " CurProjectValid="+CurrentProjectValid;
		}
	}
}
