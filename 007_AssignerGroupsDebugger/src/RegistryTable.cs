/*
 * Tree node for one NetworkFunctionId that reports it with the node's Guid as GtFuncSimpleNodeData
 * for the editor and as GtFuncDetailedNodeData from UncheckSelection.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
	internal class RegistryTable : AssemblyTree
	{
		public RegistryTable( int tag, NetworkFunctionId nfid )
			: base( tag )
		{
			NetworkFunctionId = nfid;
		}
		public NetworkFunctionId NetworkFunctionId { get; private set; }
		public override GroupTreeNodeData JoinEditor()
		{
			return new GtFuncSimpleNodeData( Guid, NetworkFunctionId );
		}
		public override GroupTreeNodeData UncheckSelection()
		{
			return new GtFuncDetailedNodeData( Guid, NetworkFunctionId );
		}
	}
}
