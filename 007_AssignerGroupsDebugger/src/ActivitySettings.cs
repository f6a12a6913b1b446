/*
 * Tree node that stores one NetworkControlId given at construction and reports it, paired with the
 * node's Guid, as GtContSimpleNodeData from JoinEditor.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AssignerGroups.Debugger
{
	internal class ActivitySettings : AssemblyTree
	{
		public ActivitySettings( int tag, NetworkControlId parentScope )
			: base( tag )
		{
			NetworkControlId = parentScope;
		}
		public NetworkControlId NetworkControlId { get; private set; }
		public override GroupTreeNodeData JoinEditor()
		{
			return new GtContSimpleNodeData( Guid, NetworkControlId );
		}
	}
}
