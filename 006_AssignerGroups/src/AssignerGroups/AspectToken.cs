using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
	/// <summary>
	///     An implementation for an assigner ControlGroup.  Internally maintains a list of NetworkControlIds it contains as
	///     well of references to other ControlGroups.
	/// </summary>
	public class AspectToken
	{
		#region Static Members

		private static readonly SeverityTraceSource trace = new SeverityTraceSource( "ControlGroup", true );
		private static readonly NetworkFunctionId noFunctionId = new NetworkFunctionId( "No Function", AssignerRegularity.Arcade, 0, 0, AssignerFunctionLocation.NoLocation );
		private static readonly NetworkControlId dummyControlId = new NetworkControlId( "ControlGroup.DummyControlId", AssignerRegularity.Arcade, 0, 0, AssignerControlLocation.NoLocation );

		#endregion
		#region Private Types

		private class ControlStack
		{
			public ControlGroupId GroupId;
			public AspectToken Group;
		}

		#endregion
		private readonly ControlGroupId controlGroupId;
		private readonly List<NetworkControlId> controlIds = new List<NetworkControlId>();
		private AspectToken[] groups;
		/// <summary>
		/// Holds children by id or by reference until first use, then becomes null; after that
		/// AddGroup refuses new children and only the groups array is read.
		/// </summary>
		private List<ControlStack> pendingGroups = new List<ControlStack>();
		private DomainService functionGroup;
		/// <summary>
		/// Set once the group has been pushed out to every control as "No Function"; assigning a
		/// different function group clears it so the next SaveDialog runs again.
		/// </summary>
		private bool finalized;
		private bool disabled;

		#region Public Properties

		/// <summary>
		/// Returns the published ControlGroupId for this group
		/// </summary>
		public ControlGroupId ShowDevice
		{
			get { return controlGroupId; }
		}

		/// <summary>
		/// Gets the Count of the NetworkControlIds added to this Group
		/// </summary>
		public int SaveStub
		{
			get { return controlIds.Count; }
		}

		/// <summary>
		/// Gets the Count of the ControlGroups added to this Group
		/// </summary>
		public int ReplaceToolbar
		{
			get
			{
				lock ( PackageQueue.uriCache )
				{
					// Before resolution the count comes from the pending list, so it can include
					// ids that later fail to resolve and end up as null entries.
					return groups == null ? pendingGroups.Count : groups.Length;
				}
			}
		}

		/// <summary>
		/// Gets if the controls contained within this group are currently disabled
		/// </summary>
		public bool SortVector
		{
			get { return disabled; }
		}

		internal static bool ClearPlugin( NetworkControlId queryID )
		{
			// Matches by reference, so only the static dummy instance counts; a new
			// NetworkControlId built with the same values is treated as a real control.
			return ReferenceEquals( queryID, dummyControlId );
		}

		private void DumpState()
		{
		}

		#endregion

		/// <summary>
		/// Class constructor
		/// </summary>
		public AspectToken( ControlGroupId queryID )
		{
			controlGroupId = queryID;
			finalized = false;
			// Registers with the shared PackageQueue from inside the constructor, so the group can
			// be looked up by id before the caller has finished filling it.
			Singleton<PackageQueue>.Instance.BuildSymbol( this );
		}

		/// <summary>
		/// Shortcut constructor for ControlGroupId structure
		/// </summary>
		public AspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle )
			: this( new ControlGroupId( queryID, activeFont, sessionCache, uriHandle ) ) {}

		/// <summary>
		/// Adds the given <see cref="NetworkControlId" /> to this group.
		/// </summary>
		/// <param name="queryID">The <see cref="NetworkControlId" /> to add.</param>
		public void ExtractTextFile( string queryID, AssignerRegularity? activeFont = null, int? sessionCache = null, int? uriHandle = null, AssignerControlLocation pathCache = AssignerControlLocation.NoLocation )
		{
			// Any part left null is taken from this group's own id, so a control added by name
			// alone shares the group's regularity, regular value and index.
			ExtractTextFile( new NetworkControlId( queryID,
					activeFont ?? ShowDevice.Regularity,
					sessionCache ?? ShowDevice.Regular,
					uriHandle ?? ShowDevice.Index,
					pathCache ) );
		}

		/// <summary>
		/// Adds the given ControlId to this group.
		/// </summary>
		public void ExtractTextFile( ControlId queryID, AssignerControlLocation activeFont = AssignerControlLocation.NoLocation )
		{
			ExtractTextFile( new NetworkControlId( queryID, activeFont ) );
		}

		/// <summary>
		/// Adds the given <see cref="NetworkControlId" /> to this group.
		/// </summary>
		/// <param name="queryID">The <see cref="NetworkControlId" /> to add.</param>
		public void ExtractTextFile( NetworkControlId queryID )
		{
			lock ( PackageQueue.uriCache )
			{
				// Controls can only be added while the group has no function group; once assigned,
				// further ids are traced as errors and dropped.
				if( functionGroup != null )
				{
					trace.TraceEvent( TraceEventType.Error, 0, "Cannot add {0} to group {1} as group already assigned", queryID, ShowDevice );
				}
				else
				{
					controlIds.Add( queryID );
				}
			}
		}

		/// <summary>
		///     Adds the DummyControlId ControlId to this group.
		/// </summary>
		public void SelectIcon()
		{
			ExtractTextFile( dummyControlId );
		}

		/// <summary>
		/// Adds the given Id to this ControlGroup.
		/// </summary>
		public void ShowDatabase( string queryID, AssignerRegularity? activeFont = null, int? sessionCache = null, int? uriHandle = null )
		{
			ShowDatabase( new ControlGroupId( queryID,
					activeFont ?? ShowDevice.Regularity,
					sessionCache ?? ShowDevice.Regular,
					uriHandle ?? ShowDevice.Index ) );
		}

		/// <summary>
		/// Adds <paramref name="queryID" /> to this ControlGroup.
		/// </summary>
		/// <param name="queryID">The <see cref="ControlGroupId" /> of a ControlGroup to add.</param>
		public void ShowDatabase( ControlGroupId queryID )
		{
			AddGroup( queryID , null );
		}

		/// <summary>
		/// Adds the given ControlGroup to this ControlGroup.
		/// </summary>
		/// <param name="queryID">A ControlGroup to add to this group.</param>
		public void ShowDatabase( AspectToken queryID )
		{
			AddGroup( null, queryID );
		}

		private void AddGroup( ControlGroupId groupId, AspectToken group )
		{
			lock ( PackageQueue.uriCache )
			{
				// Null here means ResolveGroups has already run and fixed the child list.
				if( pendingGroups == null )
				{
					trace.TraceEvent( TraceEventType.Error, 0, "Cannot add group {0} to group {1} as it has already been processed.", groupId, ShowDevice );
				}
				else
				{
					ControlStack stack;
					stack = new ControlStack();
					stack.GroupId = groupId;
					stack.Group = group;
					pendingGroups.Add( stack );
				}
			}
		}

		/// <summary>
		///     Assigns this ControlGroup to <paramref name="queryID" />.
		/// </summary>
		/// <param name="queryID">
		///     <see cref="DomainService" /> to assign this ControlGroup to.  <see langword="null" /> to unassign.
		/// </param>
		internal void QuoteDeployment( DomainService queryID )
		{
			lock ( PackageQueue.uriCache )
			{
				// Reassigning the same function group does nothing. A different one, or null,
				// detaches from the old one first so it is never linked to two at once.
				if( !ReferenceEquals( functionGroup, queryID ) )
				{
					finalized = false;
					Unassign();
					functionGroup = queryID;
					if( functionGroup != null )
					{
						functionGroup.ConnectPlugin( this );
					}
				}
			}
		}

		private void Unassign()
		{
			lock ( PackageQueue.uriCache )
			{
				if( functionGroup != null )
				{
					functionGroup.SaveSelection( this );
					functionGroup = null;
				}
			}
		}

		/// <summary>
		///     Finalizes this ControlGroup and tells the assigned FunctionGroup to build a template as neccessary.
		/// </summary>
		internal void SaveDialog()
		{
			lock ( PackageQueue.uriCache )
			{
				if( !finalized )
				{
					// Finalizing detaches from the function group and gives every real control the
					// "No Function" template; the dummy control is skipped.
					Unassign();
					foreach( NetworkControlId controlId in controlIds )
					{
						if( !ClearPlugin( controlId ) )
						{
							Singleton<PackageQueue>.Instance.GroupContentAssigner.BatchBuildTemplate( controlId, noFunctionId );
						}
					}
					EnsureGroupsResolved();
					// Entries can be null when an id failed to resolve, so such entries are
					// skipped.
					foreach( AspectToken group in groups )
					{
						if( group != null )
						{
							group.SaveDialog();
						}
					}
					// Set only after all children are finalized, so a failure partway leaves the
					// group to be finalized again on the next call.
					finalized = true;
				}
			}
		}

		/// <summary>
		///     Sets the disabled state of the ControlGroup.
		/// </summary>
		/// <param name="queryID">
		///     <see langword="true" /> to disable, <see langword="false" /> to enable.
		/// </param>
		public void GenerateSelection( bool queryID )
		{
			bool wasDisabled;

			lock ( PackageQueue.uriCache )
			{
				wasDisabled = disabled;
				disabled = queryID;
				// The function group is told only when an assigned group goes from disabled to
				// enabled; disabling, or enabling twice, raises no call.
				if( wasDisabled && !queryID && functionGroup != null )
				{
					functionGroup.DeleteToolbox( this );
				}
				EnsureGroupsResolved();
				// The new state is passed to every nested group whatever its own previous state,
				// so a child cannot stay enabled under a disabled parent.
				foreach( AspectToken group in groups )
				{
					if( group != null )
					{
						group.GenerateSelection( queryID );
					}
				}
			}
		}

		private void ResolveGroups()
		{
			lock ( PackageQueue.uriCache )
			{
				if( pendingGroups != null )
				{
					int count = pendingGroups.Count;
					groups = new AspectToken[count];
					for( int j = 0; j < count; j++ )
					{
						ControlStack stack = pendingGroups[j];
						AspectToken child = stack.Group;
						if( child == null )
						{
							// Ids are looked up in the shared PackageQueue only now, so a child
							// group may be created after it was added here by id.
							child = Singleton<PackageQueue>.Instance.OpenVector( stack.GroupId );
							if( child == null )
							{
								trace.TraceEvent( TraceEventType.Error, 0, "Failed to find ControlGroup {0}", stack.GroupId );
							}
						}
						// A failed lookup still fills its slot with null, so the array keeps the
						// same length and order as the pending list.
						groups[j] = child;
					}
					pendingGroups = null;
				}
			}
		}

		/// <summary>
		/// Runs outside the lock but ResolveGroups checks pendingGroups again under it, so two
		/// callers racing here build the array only once.
		/// </summary>
		private void EnsureGroupsResolved()
		{
			if( groups == null )
			{
				ResolveGroups();
			}
		}

		internal void TestDockingPane()
		{
			lock ( PackageQueue.uriCache )
			{
				if( functionGroup != null )
				{
					Console.WriteLine( "Currently assigned to FunctionGroup:" );
					Console.WriteLine( " {0}", functionGroup.ClearPath );
				}
				else if( finalized )
				{
					Console.WriteLine( "Currently applying \"No Function\" to all Controls" );
				}
				else
				{
					Console.WriteLine( "Not currently assigned to any FunctionGroup." );
				}
			}
		}

		internal void SaveOptions()
		{
			lock ( PackageQueue.uriCache )
			{
				Console.WriteLine( "Contains Controls:" );
				if( !controlIds.Any() )
				{
					Console.WriteLine( " None" );
				}
				else
				{
					foreach( NetworkControlId uri in controlIds )
					{
						Console.WriteLine( " {0}", uri );
					}
				}
				Console.WriteLine();

				Console.WriteLine( "Contains Control Groups:" );
				EnsureGroupsResolved();
				if( !groups.Any() )
				{
					Console.WriteLine( " None" );
				}
				else
				{
					foreach( AspectToken group in groups )
					{
						// Unresolved children print as MISSING rather than throwing.
						Console.WriteLine( " {0}", group != null && group.ShowDevice != null ? group.ShowDevice.ToString() : "MISSING" );
					}
				}
			}
		}

		internal IEnumerable<NetworkControlId> UnregisterOutline()
		{
			// Returns the live list, not a copy; adding controls while a caller enumerates it will
			// break that enumeration.
			return controlIds;
		}

		internal IEnumerable<AspectToken> NavigateSolution()
		{
			EnsureGroupsResolved();
			// May contain null entries for ids that could not be resolved.
			return groups;
		}

		/// <summary>
		///     Gets a string representation of this ControlGroup.
		/// </summary>
		/// <returns>A string representing this ControlGroup.</returns>
		public override string ToString()
		{
			StringBuilder str = new StringBuilder( base.ToString(), 128 );
			str.Append( " ID: " ).Append( ShowDevice );
			return str.ToString();
		}
	}
}
