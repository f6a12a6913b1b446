using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
	/// <summary>
	/// Representation of a node that has one or more FunctionGroupIds.
	/// </summary>
	internal class ToolboxHelper : DiskInfo, ReferenceService, ToolboxTable
	{
		#region Private Fields - FunctionGroup

		private List<FunctionGroupId> functionGroupIds;
		private string name;
		private HashSet<AssignerRegularity> regularities;
		private HashSet<int> regulars;
		private HashSet<int> indices;

		#endregion Private Fields - FunctionGroup

		#region Private Fields - ControlGroup

		private bool haveExtractControl;
		private int extractControl;

		private bool haveReplaceAddin;
		private int replaceAddin;

		private bool splitStub;
		private bool replacePage;

		#endregion Private Fields - ControlGroup

		#region Enums

		/// <summary>
		/// Order matters: Initialize sets the first grouping that varies, checking Name, then
		/// Regularity, then Regular, then Index.
		/// </summary>
		private enum ChildGrouping
		{
			None, Name, Regularity, Regular, Index
		}

		#endregion Enums

		#region Constructors

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="index">The index passed to the base node.</param>
		/// <param name="ids">The FunctionGroupIds represented by this instance.</param>
		public ToolboxHelper( int index, IEnumerable<FunctionGroupId> ids )
			: base( index )
		{
			Initialize( ids );
		}

		#endregion Constructors

		#region Public Properties - FunctionGroup

		/// <summary>
		/// Gets the FunctionGroupIds represented by this instance.
		/// </summary>
		/// <value>The List object containing all the FunctionGroupIds.</value>
		public List<FunctionGroupId> FunctionGroupIds
		{
			get
			{
				return functionGroupIds;
			}

			private set
			{
				functionGroupIds = value;
			}
		}

		/// <summary>
		/// Gets the name associated with the FunctionGroup.
		/// </summary>
		/// <value>The name associated with the FunctionGroup.</value>
		public string Name
		{
			get
			{
				return name;
			}

			private set
			{
				name = value;
			}
		}

		/// <summary>
		/// Gets the set of unique AssignerRegularities recursively represented (at least in part) by this instance.
		/// </summary>
		public HashSet<AssignerRegularity> Regularities
		{
			get
			{
				return regularities;
			}

			private set
			{
				regularities = value;
			}
		}

		/// <summary>
		/// Gets the set of unique Regular values represented by this instance.
		/// </summary>
		public HashSet<int> Regulars
		{
			get
			{
				return regulars;
			}

			private set
			{
				regulars = value;
			}
		}

		/// <summary>
		/// Gets the indices of this instance in the conceptual
		/// list of FunctionGroups gleaned from assignmentdatabase.eel.
		/// </summary>
		public HashSet<int> Indices
		{
			get
			{
				return indices;
			}

			private set
			{
				indices = value;
			}
		}

		#endregion Public Properties - FunctionGroup

		#region Public Properties - ControlGroup

		/// <summary>
		/// Gets the most common ExtractControl value among this instance's children.
		/// </summary>
		public int ExtractControl
		{
			get
			{
				return ComputeExtractControl();
			}
		}

		/// <summary>
		/// Gets the most common ReplaceAddin value among this instance's children.
		/// </summary>
		public int ReplaceAddin
		{
			get
			{
				return ComputeReplaceAddin();
			}
		}

		/// <summary>
		/// Gets or sets whether descendants indicate the presence of anomalous configurations.
		/// </summary>
		public bool SplitStub
		{
			get
			{
				return splitStub;
			}

			set
			{
				// The event is raised only on an actual change, which stops repeated sets from
				// sending notices up the tree.
				if ( value != splitStub )
				{
					splitStub = value;
					RaiseAnomalyChanged();
				}
			}
		}

		/// <summary>
		/// Gets whether descendants indicate the presence of anomalous pages.
		/// </summary>
		public bool ReplacePage
		{
			get
			{
				return replacePage;
			}

			private set
			{
				if ( value != replacePage )
				{
					replacePage = value;
					RaiseAnomalyChanged();
				}
			}
		}

		#endregion Public Properties - ControlGroup

		#region Events

		/// <summary>
		/// This event is raised when a ControlGroup parent's anomaly status
		/// changes and the description should be updated.
		/// </summary>
		public event EventHandler previousCategory;

		#endregion Events

		#region Public Methods - ControlGroup

		/// <summary>
		/// Returns whether there are anomalies in the instance's children.
		/// </summary>
		/// <returns>True if anomalies are found; otherwise, false.</returns>
		public bool ExitConfig()
		{
			return splitStub || replacePage;
		}

		/// <summary>
		/// Recursively discovers anomalies in the instance's children.
		/// </summary>
		public void EditPartition()
		{
			// Wipe out any potentially incorrect state
			SplitStub = false;
			BuildChildren();

			List<ToolboxTable> collection = Children.OfType<ToolboxTable>().ToList();
			// With one child or none there is nothing to compare, so SplitStub stays false.
			if ( collection.Count > 1 )
			{
				int firstControl = collection[ 0 ].ExtractControl;
				// |= keeps an earlier true; for example child controls 3, 3, 5 compare against 3
				// and set the flag.
				SplitStub |= collection.Any( element => element.ExtractControl != firstControl );

				int firstAddin = collection[ 0 ].ReplaceAddin;
				SplitStub |= collection.Any( element => element.ReplaceAddin != firstAddin );
			}

			// The recursion runs after this node's own check, so each level is rechecked against
			// freshly built children.
			foreach ( ReferenceService parent in Children.OfType<ReferenceService>() )
			{
				parent.EditPartition();
			}
		}

		#endregion Public Methods - ControlGroup

		#region Public Methods

		public override GtNodeChildData InsertTextFile()
		{
			// Children must be built before the base class collects child data, or a first request
			// would see an empty list.
			BuildChildren();
			return base.InsertTextFile();
		}

		public override GroupTreeNodeData ToggleWindow()
		{
			return new GtFuncGroupsSimpleNodeData( Guid, Name, Regularities, Regulars, Indices );
		}

		#endregion Public Methods

		#region Private Methods

		private int ComputeExtractControl()
		{
			// The most common value is cached on first use and never cleared, so later changes in
			// children are not reflected.
			if ( !haveExtractControl )
			{
				BuildChildren();

				List<ToolboxTable> collection = Children.OfType<ToolboxTable>().ToList();
				if ( collection.Count > 0 )
				{
					// Ties between equally common values go to the value seen first, because
					// OrderByDescending is a stable sort. For example, 2, 7, 7, 2 gives 2.
					extractControl = collection
						.Select( element => element.ExtractControl )
						.GroupBy( value => value )
						.OrderByDescending( group => group.Count() )
						.First().Key;
				}
				else
				{
					// A node with no ToolboxTable children reports 0.
					extractControl = 0;
				}

				haveExtractControl = true;
			}

			return extractControl;
		}

		private int ComputeReplaceAddin()
		{
			if ( !haveReplaceAddin )
			{
				BuildChildren();

				List<ToolboxTable> collection = Children.OfType<ToolboxTable>().ToList();
				if ( collection.Count > 0 )
				{
					replaceAddin = collection
						.Select( element => element.ReplaceAddin )
						.GroupBy( value => value )
						.OrderByDescending( group => group.Count() )
						.First().Key;
				}
				else
				{
					replaceAddin = 0;
				}

				haveReplaceAddin = true;
			}

			return replaceAddin;
		}

		private void Initialize( IEnumerable<FunctionGroupId> ids )
		{
			FunctionGroupIds = ids.ToList();
			// Start at None so each later check only sets the grouping when no earlier field
			// already differed.
			Grouping = ChildGrouping.None;

			if ( FunctionGroupIds.Count == 0 )
			{
				// An empty id list keeps grouping None, so no children are ever built, and the
				// sets stay null.
				Name = "*none*";
				return;
			}

			FunctionGroupId first = FunctionGroupIds.First();
			// The regularity, regular and index sets below always hold every distinct value, even
			// when the grouping comes from the name.
			if ( FunctionGroupIds.All( element => element.Name == first.Name ) )
			{
				Name = first.Name;
			}
			else
			{
				Name = "*multiple*";
				// Name wins over every other field; later fields still fill their sets but leave
				// the grouping alone.
				Grouping = ChildGrouping.Name;
			}

			if ( FunctionGroupIds.All( element => element.Regularity == first.Regularity ) )
			{
				Regularities = new HashSet<AssignerRegularity> { first.Regularity };
			}
			else
			{
				Regularities = new HashSet<AssignerRegularity>( FunctionGroupIds.Select( element => element.Regularity ) );
				if ( Grouping == ChildGrouping.None ) Grouping = ChildGrouping.Regularity;
			}

			if ( FunctionGroupIds.All( element => element.Regular == first.Regular ) )
			{
				Regulars =  new HashSet<int> { first.Regular };
			}
			else
			{
				Regulars = new HashSet<int>( FunctionGroupIds.Select( element => element.Regular ) );
				if ( Grouping == ChildGrouping.None ) Grouping = ChildGrouping.Regular;
			}

			if ( FunctionGroupIds.All( element => element.Index == first.Index ) )
			{
				Indices = new HashSet<int> { first.Index };
			}
			else
			{
				Indices = new HashSet<int>( FunctionGroupIds.Select( element => element.Index ) );
				if ( Grouping == ChildGrouping.None ) Grouping = ChildGrouping.Index;
			}
		}

		private void BuildChildren()
		{
			// Children are built once; Clear below only runs the first time, so later calls keep
			// the same child objects and their subscriptions.
			if ( HaveParsedChildren ) return; // No work to do...we've already constructed all child nodes

			switch ( Grouping )
			{
				case ChildGrouping.Name:
					Children.Clear();
					// Duplicates are removed before sorting so each distinct name gives exactly
					// one child, in ordinal string order.
					List<string> names  = new HashSet<string>( FunctionGroupIds.Select( element => element.Name ) ).ToList();
					names.Sort();
					foreach ( List<FunctionGroupId> subset in names.Select( element => GetByName( element ) ) )
					{
						// A single id becomes a leaf; two or more become a nested ToolboxHelper
						// that groups again on the next field that differs.
						if ( subset.Count == 1 )
						{
							var n = new WindowInvoker( Singleton<GroupDebugger>.Instance.RebuildContext(), subset[ 0 ], "" );
							// Each child is subscribed here so its anomaly changes recompute
							// ReplacePage on this node.
							n.previousCategory += OnChildAnomalyChanged;
							Children.Add( n );
						}
						else
						{
							var n = new ToolboxHelper( Singleton<GroupDebugger>.Instance.RebuildContext(), subset );
							n.previousCategory += OnChildAnomalyChanged;
							Children.Add( n );
						}
					}
					break;
				case ChildGrouping.Regularity:
					Children.Clear();
					List<AssignerRegularity> regularityList = new HashSet<AssignerRegularity>( FunctionGroupIds.Select( element => element.Regularity ) ).ToList();
					regularityList.Sort();
					foreach ( List<FunctionGroupId> subset in regularityList.Select( element => GetByRegularity( element ) ) )
					{
						if ( subset.Count == 1 )
						{
							var n = new WindowInvoker( Singleton<GroupDebugger>.Instance.RebuildContext(), subset[ 0 ], "" );
							n.previousCategory += OnChildAnomalyChanged;
							Children.Add( n );
						}
						else
						{
							var n = new ToolboxHelper( Singleton<GroupDebugger>.Instance.RebuildContext(), subset );
							n.previousCategory += OnChildAnomalyChanged;
							Children.Add( n );
						}
					}
					break;
				case ChildGrouping.Regular:
					Children.Clear();
					List<int> regularList = new HashSet<int>( FunctionGroupIds.Select( element => element.Regular ) ).ToList();
					regularList.Sort();
					foreach ( List<FunctionGroupId> subset in regularList.Select( element => GetByRegular( element ) ) )
					{
						if ( subset.Count == 1 )
						{
							var n = new WindowInvoker( Singleton<GroupDebugger>.Instance.RebuildContext(), subset[ 0 ], "" );
							n.previousCategory += OnChildAnomalyChanged;
							Children.Add( n );
						}
						else
						{
							var n = new ToolboxHelper( Singleton<GroupDebugger>.Instance.RebuildContext(), subset );
							n.previousCategory += OnChildAnomalyChanged;
							Children.Add( n );
						}
					}
					break;
				case ChildGrouping.Index:
					Children.Clear();
					// SortedList.Add throws on a duplicate key, so two ids with the same Index
					// make this branch fail.
					SortedList<int, FunctionGroupId> byIndex = new SortedList<int, FunctionGroupId>( FunctionGroupIds.Count );
					foreach ( FunctionGroupId fgID in FunctionGroupIds )
					{
						byIndex.Add( fgID.Index, fgID );
					}

					foreach ( KeyValuePair<int, FunctionGroupId> kvp in byIndex )
					{
						// The index grouping is the last level, so every id becomes a leaf here.
						var n = new WindowInvoker( Singleton<GroupDebugger>.Instance.RebuildContext(), kvp.Value, "" );
						n.previousCategory += OnChildAnomalyChanged;
						Children.Add( n );
					}
					break;
			}

			HaveParsedChildren = true;
		}

		private void OnChildAnomalyChanged( object sender, EventArgs e )
		{
			// Rechecks every child on each notice rather than just the sender, so one child
			// clearing its anomaly does not clear this node while a sibling still has one.
			ReplacePage = Children.OfType<ReferenceService>().Any( element => element.ExitConfig() );
		}

		private void RaiseAnomalyChanged()
		{
			var handler = previousCategory;
			// Copying to a local avoids a race if the last handler unsubscribes between the check
			// and the call; the args are passed as null.
			if ( handler != null ) handler( this, null );
		}

		private ChildGrouping Grouping
		{
			get
			{
				return grouping;
			}

			set
			{
				grouping = value;
			}
		}
		private ChildGrouping grouping;

		private List<FunctionGroupId> GetByName( string value )
		{
			return FunctionGroupIds.Where( element => element.Name == value ).ToList();
		}

		private List<FunctionGroupId> GetByRegularity( AssignerRegularity value )
		{
			return FunctionGroupIds.Where( element => element.Regularity == value ).ToList();
		}

		private List<FunctionGroupId> GetByRegular( int value )
		{
			return FunctionGroupIds.Where( element => element.Regular == value ).ToList();
		}

		#endregion Private Methods
	}
}
