/*
 * Tree node for one ControlGroupId whose children are built lazily from the control group that
 * GroupManager finds for that id. Each contained control group becomes a ResourceDesigner and each
 * control id an ActivitySettings, so the tree expands recursively.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
	internal class ResourceDesigner : AssemblyTree
	{
		public ResourceDesigner( int tag, ControlGroupId parentScope )
			: base( tag )
		{
			ControlGroupId = parentScope;
		}
		public ControlGroupId ControlGroupId { get; private set; }
		public override GtNodeChildData FormatAssistant()
		{
			RemoveProcess();
			return base.FormatAssistant();
		}
		public override GroupTreeNodeData JoinEditor()
		{
			return new GtContGroupSimpleNodeData( Guid, ControlGroupId );
		}
		private void RemoveProcess()
		{
			if ( HaveParsedChildren )
				return;
			Children.Clear();
			ControlGroup controlGroup = Singleton<GroupManager>.Instance.FindControlGroup( ControlGroupId );
			// If the group is not found, the node has no children and HaveParsedChildren stays
			// false, so the lookup runs again on the next request.
			if ( controlGroup == null )
				return;
			foreach ( ControlGroupId contId in controlGroup.GetContainedControlGroupIds() )
				Children.Add( new ResourceDesigner( Singleton<GroupDebugger>.Instance.LoadAssembly(), contId ) );
			foreach ( NetworkControlId controlId in controlGroup.GetControlIds() )
				Children.Add( new ActivitySettings( Singleton<GroupDebugger>.Instance.LoadAssembly(), controlId ) );
			HaveParsedChildren = true;
		}
	}
}
