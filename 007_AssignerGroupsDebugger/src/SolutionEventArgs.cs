/*
 * Tree node for one FunctionGroupId that flags whether any of the function group's control groups
 * has a control group count or control count differing from the group's own counts, and passes
 * that flag up the tree. IncreaseProject recomputes AttachControl for this node and then for every
 * BuilderScope child. SelectMemory is derived from the children through the dataHandle event,
 * which each child raises when either of its flags changes. Children are built lazily from the
 * group found by GroupManager, and the two counts exposed as properties are looked up once and
 * cached.
 */
using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
	internal class SolutionEventArgs : AssemblyTree, BuilderScope, ConfigToken
	{
		#region constructors

		public SolutionEventArgs( int tag, FunctionGroupId parentScope, string optionsCache )
			: base( tag )
		{
			FunctionGroupId = parentScope;
			SwapPointKey = optionsCache;
		}
		#endregion constructors

		#region	public	properties

		public FunctionGroupId FunctionGroupId { get; private set; }
		public string SwapPointKey { get; private set; }
		/// <summary>
		/// Both counts are read from GroupManager on first access and then cached, so later changes
		/// to the group are not reflected.
		/// </summary>
		public int ChangeBuilder { get { return CloneForm(); } }
		public int FindDockingPane { get { return ListMemory(); } }

		public event EventHandler dataHandle;

		/// <summary>
		/// True when any BuilderScope child reports SortPackage; it is set only by ReduceDatabase,
		/// and a change raises dataHandle so the parent recomputes in turn.
		/// </summary>
		public bool SelectMemory
		{
			get { return valuesId; }
			private set
			{
				if ( value != valuesId )
				{
					valuesId = value;
					HideResource();
				}
			}
		}
		public bool AttachControl
		{
			get { return matchResource; }
			private set
			{
				if ( value != matchResource )
				{
					matchResource = value;
					HideResource();
				}
			}
		}
		#endregion public properties

		#region public methods

		/// <summary>
		/// Combined flag a parent reads: this node or something below it is flagged.
		/// </summary>
		public bool SortPackage()
		{
			return valuesId || matchResource;
		}
		public void IncreaseProject()
		{
			StreamList primaryView = new StreamList();
			// Cleared first so the checks below start from false; if the result ends up true
			// again, dataHandle fires twice.
			AttachControl = false;
			// compute if the debugger's function group's contained function groups 
			// differs from its FunctionGroup's contained function group ids
			primaryView.tag = Singleton<GroupManager>.Instance.FindFunctionGroup( FunctionGroupId );
			if ( primaryView.tag == null )
			{
				// A function group that can no longer be found counts as a mismatch.
				AttachControl = true;
			}
			else
			{
				// Example: a group with NumFunctionGroups 2 and NumFunctions 5 is flagged if any
				// of its control groups contains other than 2 control groups or other than 5
				// controls.
				AttachControl |= primaryView.tag.GetControlGroups().Any( primaryView.SaveStream );
				AttachControl |= primaryView.tag.GetControlGroups().Any( primaryView.ChangeMemory );
			}
			// Children are updated after this node, and each flag change in a SolutionEventArgs
			// child reaches ReduceDatabase here through dataHandle.
			foreach ( var item in Children.OfType<BuilderScope>() )
				item.IncreaseProject();
		}
		public override GtNodeChildData FormatAssistant()
		{
			RemoveProcess();
			return base.FormatAssistant();
		}
		public override GroupTreeNodeData JoinEditor()
		{
			return new GtFuncGroupSimpleNodeData( Guid, FunctionGroupId );
		}
		public override GroupTreeNodeData UncheckSelection()
		{
			// Falls back to the simple node data when the group is not found.
			FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup( FunctionGroupId );
			if ( fg != null )
				return new GtFuncGroupDetailedNodeData( Guid, fg, SwapPointKey );
			return JoinEditor();
		}
		#endregion public methods

		#region private methods

		private void RemoveProcess()
		{
			if ( HaveParsedChildren )
				return;
			Children.Clear();
			FunctionGroup functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup( FunctionGroupId );
			if ( functionGroup == null )
				return;
			// Counts positions so each child gets the swap point key stored at the same index.
			int index = 0;
			foreach ( FunctionGroupId funcGrpId in functionGroup.GetContainedFunctionGroupIds() )
			{
				SolutionEventArgs primary = new SolutionEventArgs(
					Singleton<GroupDebugger>.Instance.LoadAssembly(), funcGrpId, functionGroup.GetSwapPointKeyForIndex( index ) );
				// Subscribing lets each child's flag changes recompute this node's SelectMemory.
				primary.dataHandle += ReduceDatabase;
				Children.Add( primary );
				index++;
			}
			foreach ( NetworkFunctionId netFnId in functionGroup.GetFunctionIds() )
				Children.Add( new RegistryTable( Singleton<GroupDebugger>.Instance.LoadAssembly(), netFnId ) );
			HaveParsedChildren = true;
		}
		private void HideResource()
		{
			// Copied to a local so the null check and the call use the same delegate; the sender
			// is this node and the event args are null.
			var eh = dataHandle;
			if ( eh != null )
				eh( this, null );
		}
		private void ReduceDatabase( object tag, EventArgs parentScope )
		{
			SelectMemory = Children.OfType<BuilderScope>().Any( e => e.SortPackage() );
		}
		private int CloneForm()
		{
			if ( !propStoreList )
			{
				FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup( FunctionGroupId );
				propCacheList = fg != null ? fg.NumFunctionGroups : 0;
				propStoreList = true;
			}
			return propCacheList;
		}
		private int ListMemory()
		{
			if ( !changeDirective )
			{
				FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup( FunctionGroupId );
				conceptValuesMap = fg != null ? fg.NumFunctions : 0;
				changeDirective = true;
			}
			return conceptValuesMap;
		}
		#endregion private methods

		#region private fields

		private bool valuesId;
		private bool matchResource;
		private bool propStoreList; private int propCacheList;
		private bool changeDirective; private int conceptValuesMap;
		#endregion private fields

		/// <summary>
		/// Compares a control group's counts with the function group held in tag, which
		/// IncreaseProject checks for null before using these methods.
		/// </summary>
		private class StreamList
		{
			public FunctionGroup tag;
			internal bool SaveStream( ControlGroup cg )
			{
				return cg.NumControlGroups != tag.NumFunctionGroups;
			}
			internal bool ChangeMemory( ControlGroup cg )
			{
				return cg.NumControls != tag.NumFunctions;
			}
		}
	}
}
