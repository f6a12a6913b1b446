/*
 * Gathers a set of ControlGroupIds into one tree node and expands it lazily by the first field on
 * which the ids differ. The constructor compares every id against the first one on Name,
 * Regularity, Regular and Index. For each field it records the shared value or the set of distinct
 * values, and it keeps the first differing field in UnfoldPoint. When children are requested,
 * RemoveProcess splits the ids into sorted buckets on that field. A single id becomes a
 * ResourceDesigner, while several ids become a nested DriveStack, which repeats the split on its
 * own next differing field.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
	internal class DriveStack : AssemblyTree
	{
		public DriveStack( int tag, IEnumerable<ControlGroupId> parentScope )
			: base( tag )
		{
			DisableActivator( parentScope );
		}
		/// <summary>
		/// Snapshot taken at construction; every later label and split works on this list.
		/// </summary>
		public List<ControlGroupId> ControlGroupIds { get; private set; }
		public string Name { get; private set; }
		public HashSet<AssignerRegularity> Regularities { get; private set; }
		public HashSet<int> Regulars { get; private set; }
		public HashSet<int> Indices { get; private set; }
		/// <summary>
		/// Children are built on the first request, and the base class then formats them.
		/// </summary>
		public override GtNodeChildData FormatAssistant()
		{
			RemoveProcess();
			return base.FormatAssistant();
		}
		public override GroupTreeNodeData JoinEditor()
		{
			return new GtContGroupsSimpleNodeData( Guid, Name,
				Regularities, Regulars, Indices );
		}
		private void DisableActivator( IEnumerable<ControlGroupId> scope )
		{
			ProcessDictionary primaryView = new ProcessDictionary();
			ControlGroupIds = scope.ToList();
			// Starts as None so that each later check sets it only if no earlier field has
			// differed; the order Name, Regularity, Regular, Index therefore decides which field
			// the node splits on.
			UnfoldPoint = ResourceScope.None;
			if ( ControlGroupIds.Count == 0 )
			{
				// With no ids, UnfoldPoint stays None and the three value sets are never assigned.
				Name = "*none*";
			}
			else
			{
				// The first id is the reference, and All() with its predicates is true only when
				// every id matches it on that field.
				primaryView.tag = ControlGroupIds.First();
				if ( ControlGroupIds.All( primaryView.SaveStream ) )
				{
					Name = primaryView.tag.Name;
				}
				else
				{
					// Example: names A, A, B give *multiple* and make Name the split field,
					// whatever the other fields hold.
					Name = "*multiple*";
					UnfoldPoint = ResourceScope.Name;
				}
				if ( ControlGroupIds.All( primaryView.ChangeMemory ) )
				{
					Regularities = new HashSet<AssignerRegularity>
					{
						primaryView.tag.Regularity
					};
				}
				else
				{
					// Distinct values are collected here, but Regularity becomes the split field
					// only if every name matched.
					Regularities = new HashSet<AssignerRegularity>( ControlGroupIds.Select( e => e.Regularity ) );
					if ( UnfoldPoint == ResourceScope.None )
						UnfoldPoint = ResourceScope.Regularity;
				}
				if ( ControlGroupIds.All( primaryView.RebuildPath ) )
				{
					Regulars = new HashSet<int>
					{
						primaryView.tag.Regular
					};
				}
				else
				{
					Regulars = new HashSet<int>( ControlGroupIds.Select( e => e.Regular ) );
					if ( UnfoldPoint == ResourceScope.None )
						UnfoldPoint = ResourceScope.Regular;
				}
				if ( ControlGroupIds.All( primaryView.DisconnectBitmap ) )
				{
					Indices = new HashSet<int>
					{
						primaryView.tag.Index
					};
				}
				else
				{
					Indices = new HashSet<int>( ControlGroupIds.Select( e => e.Index ) );
					if ( UnfoldPoint == ResourceScope.None )
						UnfoldPoint = ResourceScope.Index;
				}
			}
		}
		/// <summary>
		/// Field a node splits its ids on when expanded; None adds no children.
		/// </summary>
		private enum ResourceScope
		{
			None,
			Name,
			Regularity,
			Regular,
			Index,
		}
		private ResourceScope UnfoldPoint { get; set; }
		private void RemoveProcess()
		{
			// Guards against rebuilding, so each node creates its children once even if
			// FormatAssistant runs repeatedly.
			if ( HaveParsedChildren )
				return;
			switch ( UnfoldPoint )
			{
				case ResourceScope.Name:
				{
					Children.Clear();
					// Distinct names are sorted so children appear in name order, and each name's
					// matching ids form one bucket.
					List<string> cats = new HashSet<string>( ControlGroupIds.Select( e => e.Name ) ).ToList();
					cats.Sort();
					foreach ( List<ControlGroupId> ids in cats.Select( DisconnectContext ) )
					{
						// A one-id bucket becomes a leaf for that control group; a larger bucket
						// becomes a nested DriveStack whose constructor finds the next differing
						// field among those ids.
						if ( ids.Count == 1 )
						{
							Children.Add( new ResourceDesigner( Singleton<GroupDebugger>.Instance.LoadAssembly(), ids[0] ) );
						}
						else
						{
							Children.Add( new DriveStack( Singleton<GroupDebugger>.Instance.LoadAssembly(), ids ) );
						}
					}
					break;
				}
				case ResourceScope.Regularity:
				{
					Children.Clear();
					List<AssignerRegularity> concepts = new HashSet<AssignerRegularity>( ControlGroupIds.Select( e => e.Regularity ) ).ToList();
					concepts.Sort();
					foreach ( List<ControlGroupId> ids in concepts.Select( DetachReference ) )
					{
						if ( ids.Count == 1 )
						{
							Children.Add( new ResourceDesigner( Singleton<GroupDebugger>.Instance.LoadAssembly(), ids[0] ) );
						}
						else
						{
							Children.Add( new DriveStack( Singleton<GroupDebugger>.Instance.LoadAssembly(), ids ) );
						}
					}
					break;
				}
				case ResourceScope.Regular:
				{
					Children.Clear();
					List<int> regulars = new HashSet<int>( ControlGroupIds.Select( e => e.Regular ) ).ToList();
					regulars.Sort();
					foreach ( List<ControlGroupId> ids in regulars.Select( CopyConfig ) )
					{
						if ( ids.Count == 1 )
						{
							Children.Add( new ResourceDesigner( Singleton<GroupDebugger>.Instance.LoadAssembly(), ids[0] ) );
						}
						else
						{
							Children.Add( new DriveStack( Singleton<GroupDebugger>.Instance.LoadAssembly(), ids ) );
						}
					}
					break;
				}
				case ResourceScope.Index:
				{
					Children.Clear();
					// Reached only when Name, Regularity and Regular all match, so each id becomes
					// its own ResourceDesigner ordered by Index; a repeated Index makes
					// SortedList.Add throw ArgumentException.
					SortedList<int, ControlGroupId> sortedList = new SortedList<int, ControlGroupId>( ControlGroupIds.Count );
					foreach ( ControlGroupId cgId in ControlGroupIds )
						sortedList.Add( cgId.Index, cgId );
					foreach ( KeyValuePair<int, ControlGroupId> kv in sortedList )
						Children.Add( new ResourceDesigner( Singleton<GroupDebugger>.Instance.LoadAssembly(), kv.Value ) );
					break;
				}
			}
			// Set even when UnfoldPoint is None, so a node whose ids agree on every field never
			// gets children.
			HaveParsedChildren = true;
		}
		/// <summary>
		/// Each of the three bucket methods returns, in the list's original order, the ids whose
		/// field equals the given value.
		/// </summary>
		private List<ControlGroupId> DisconnectContext( string tag )
		{
			PartitionStream secondaryView = new PartitionStream();
			secondaryView.tag = tag;
			return ControlGroupIds.Where( secondaryView.SaveStream ).ToList();
		}
		private List<ControlGroupId> DetachReference( AssignerRegularity tag )
		{
			ActivatorStack secondaryView = new ActivatorStack();
			secondaryView.tag = tag;
			return ControlGroupIds.Where( secondaryView.SaveStream ).ToList();
		}
		private List<ControlGroupId> CopyConfig( int tag )
		{
			SolutionOptions secondaryView = new SolutionOptions();
			secondaryView.tag = tag;
			return ControlGroupIds.Where( secondaryView.SaveStream ).ToList();
		}
		/// <summary>
		/// Holds the reference id for the constructor's All() checks, with one comparison method
		/// per field.
		/// </summary>
		private class ProcessDictionary
		{
			public ControlGroupId tag;
			internal bool SaveStream( ControlGroupId ctrlGrpId )
			{
				return ctrlGrpId.Name == tag.Name;
			}
			internal bool ChangeMemory( ControlGroupId ctrlGrpId )
			{
				return ctrlGrpId.Regularity == tag.Regularity;
			}
			internal bool RebuildPath( ControlGroupId ctrlGrpId )
			{
				return ctrlGrpId.Regular == tag.Regular;
			}
			internal bool DisconnectBitmap( ControlGroupId ctrlGrpId )
			{
				return ctrlGrpId.Index == tag.Index;
			}
		}
		/// <summary>
		/// Holds the single value for one bucket and matches ids on their Name; the two classes
		/// below do the same for Regularity and Regular.
		/// </summary>
		private class PartitionStream
		{
			public string tag;
			internal bool SaveStream( ControlGroupId ctrlGrpId )
			{
				return ctrlGrpId.Name == tag;
			}
		}
		private class ActivatorStack
		{
			public AssignerRegularity tag;
			internal bool SaveStream( ControlGroupId ctrlGrpId )
			{
				return ctrlGrpId.Regularity == tag;
			}
		}
		private class SolutionOptions
		{
			public int tag;
			internal bool SaveStream( ControlGroupId ctrlGrpId )
			{
				return ctrlGrpId.Regular == tag;
			}
		}
	}
}
