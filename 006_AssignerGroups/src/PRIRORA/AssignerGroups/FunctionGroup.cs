/*
 * Holds an ordered set of function ids and an ordered list of child function groups, and applies
 * both to every control group it is assigned to. Child groups are first queued as ids or
 * instances, then resolved once into a fixed array through the GroupManager. After that, no more
 * children can be added, and named swap points let one slot be replaced, which reassigns the
 * children of each recorded control group. Functions can be added only until the first control
 * group is recorded. Shared lists are guarded by the GroupManager's content lock, and each
 * instance registers itself with the GroupManager when constructed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups {

	public class FunctionGroup {
		/// <summary>
		/// Order matters: the function at position i goes to the control at position i of each
		/// assigned control group.
		/// </summary>
		private readonly List<FunctionId> functionIds = new List<FunctionId>();

		private class PendingGroupEntry {
			public FunctionGroupId groupId;
			public FunctionGroup group;
		}

		/// <summary>
		/// Queue of children added before resolution; set to null once resolved, which is what
		/// later add calls test in order to refuse new children.
		/// </summary>
		private List<PendingGroupEntry> pendingGroups = new List<PendingGroupEntry>();

		/// <summary>
		/// Maps a swap point name to a child slot index; created on the first named child, so it
		/// stays null for groups without swap points.
		/// </summary>
		private Dictionary<string, int> swapPoints;

		/// <summary>
		/// Control groups this group is currently applied to, added by BatchBuildGroup and removed
		/// by SaveStub.
		/// </summary>
		private readonly List<ControlGroup> controlGroups = new List<ControlGroup>();

		/// <summary>
		/// Null until resolution; then it has one slot per queued child in the same order, and a
		/// slot is null when its id could not be found.
		/// </summary>
		private FunctionGroup[] containedGroups;

		private readonly FunctionGroupId id;

		private static readonly FunctionId noFunctionId = new FunctionId( "No Function", AssignerRegularity.PerConsole, 0, 0 );
		public static readonly FunctionGroupId BlankFunctionGroupId = new FunctionGroupId( "BlankFunctionGroup", AssignerRegularity.PerConsole, 0, 0 );
		/// <summary>
		/// Shared marker instance compared by reference in IsBlank; a blank group fills controls
		/// with noFunctionId and children with itself, skipping the count checks.
		/// </summary>
		private static readonly FunctionGroup blankFunctionGroup = new FunctionGroup( BlankFunctionGroupId );
		private static readonly SeverityTraceSource trace = new SeverityTraceSource( "FunctionGroup" );

		public FunctionId NoFunctionId => noFunctionId;

		public FunctionGroupId Id => id;

		public int NumFunctions => functionIds.Count;

		public int NumFunctionGroups {
			get {
				lock( GroupManager.GroupContentLock ) {
					// Counts the queue before resolution and the array afterwards, so the value is
					// the same on either side of resolution.
					return containedGroups == null ? pendingGroups.Count : containedGroups.Length;
				}
			}
		}

		public IEnumerable<FunctionGroupId> GetContainedFunctionGroupIds() {
			if( NumFunctionGroups == 0 ) {
				return Enumerable.Empty<FunctionGroupId>();
			}
			// Deferred query; for a queued entry, the instance's id is used when an instance was
			// given, otherwise the stored id.
			return containedGroups != null ? containedGroups.Select(group => group.Id) :
											pendingGroups.Select(entry => entry.group != null ? entry.group.Id : entry.groupId);
		}

		/// <summary>
		/// Returns the first name mapped to the index, or an empty string; each named child gets a
		/// distinct index, so at most one name matches.
		/// </summary>
		public string GetSwapPointKeyForIndex( int index ) {
			if( swapPoints != null ) {
				foreach( KeyValuePair<string, int> kvp in swapPoints.Where( entry => entry.Value == index ) ) {
					return kvp.Key;
				}
			}
			return string.Empty;
		}

		public Dictionary<string, int> GetSwapPoints() {
			return swapPoints;
		}

		public IEnumerable<FunctionId> GetFunctionIds() {
			// The Select is deferred, so MapFunctionId runs each time the result is enumerated.
			return GetMappedFunctionIds();
		}

		public IEnumerable<ControlGroup> GetControlGroups() {
			return controlGroups;
		}

		/// <summary>
		/// The new instance is handed to the GroupManager before any functions or children are
		/// added to it.
		/// </summary>
		public FunctionGroup( FunctionGroupId functionGroupId ) {
			id = functionGroupId;
			Singleton<GroupManager>.Instance.AddFunctionGroup( this );
		}

		public FunctionGroup( string name, AssignerRegularity regularity, int regular, int index )
			: this( new FunctionGroupId( name, regularity, regular, index ) ) {}

		/// <summary>
		/// Any of regularity, regular or index left null is taken from this group's own id; returns
		/// this so that calls can be chained.
		/// </summary>
		public FunctionGroup AddFunction(string functionName, AssignerRegularity? regularity = null, int? regular = null, int? index = null) {
			AddFunction(new FunctionId(functionName, regularity ?? Id.Regularity, regular ?? Id.Regular, index ?? Id.Index));
			return this;
		}

		public FunctionGroup AddFunction( FunctionId functionId ) {
			lock( GroupManager.GroupContentLock ) {
				// Once a control group is recorded, the function list is frozen and the call is
				// only logged.
				if( controlGroups.Count > 0 ) {
					trace.TraceEvent( TraceEventType.Error, 0, "Cannot add {0} to group {1} as group already assigned", functionId, Id );
				}
				else {
					functionIds.Add( functionId.Intern() );
				}
			}
			return this;
		}

		public FunctionGroup AddFunctionGroup(string functionGroupName, AssignerRegularity? regularity = null, int? regular = null, int? index = null, string swapPoint = null) {
			AddFunctionGroup(new FunctionGroupId(functionGroupName, regularity ?? Id.Regularity, regular ?? Id.Regular, index ?? Id.Index), swapPoint);
			return this;
		}

		public FunctionGroup AddFunctionGroup( FunctionGroupId functionGroupId, string swapPoint = null ) {
			AddContainedGroup( functionGroupId, null, swapPoint );
			return this;
		}

		public FunctionGroup AddFunctionGroup( FunctionGroup functionGroup, string swapPoint = null ) {
			AddContainedGroup( null, functionGroup, swapPoint );
			return this;
		}

		public FunctionGroup AddBlankFunctionGroup( string swapPoint = null ) {
			AddContainedGroup( null, blankFunctionGroup, swapPoint );
			return this;
		}

		private void AddContainedGroup( FunctionGroupId groupId, FunctionGroup group, string swapPoint ) {
			lock( GroupManager.GroupContentLock ) {
				// A null queue means the children were already resolved into an array, so late
				// additions are logged and dropped.
				if( pendingGroups == null ) {
					trace.TraceEvent(TraceEventType.Error, 0, "Cannot add group {0} to group {1} as it has already been processed.", groupId ?? group.Id, Id);
				}
				else {
					pendingGroups.Add(new PendingGroupEntry { groupId = groupId, group = group });
					if( swapPoint != null ) {
						if( swapPoints == null ) {
							swapPoints = new Dictionary<string, int>();
						}
						// The slot index is the child's position in the queue, which resolution
						// keeps as its position in containedGroups; adding a, then b with swap
						// point "x", stores x -> 1.
						int i = pendingGroups.Count - 1;
						try {
							swapPoints.Add( swapPoint, i );
						}
						catch( ArgumentException ) {
							trace.TraceEvent(TraceEventType.Error, 0, "Failed to add swap point {0} to FunctionGroup {1} as it's a duplicate.", swapPoint, Id);
						}
					}
				}
			}
		}

		private IEnumerable<FunctionId> GetMappedFunctionIds() {
			return functionIds.Select(MapFunctionId);
		}

		private static bool IsBlank( FunctionGroup group ) {
			// Reference comparison with the shared instance, not an id comparison.
			return(group == blankFunctionGroup);
		}

		private bool IsBlank() {
			return IsBlank( this );
		}

		internal void BatchBuildGroup( ControlGroup controlGroup ) {
			lock( GroupManager.GroupContentLock ) {
				// Recorded first so that later swaps reach this control group; AddFunction is
				// refused from here on.
				controlGroups.Add( controlGroup );
			}
			ApplyToControlGroup( controlGroup );
		}

		internal void SaveStub( ControlGroup controlGroup ) {
			lock( GroupManager.GroupContentLock ) {
				controlGroups.Remove( controlGroup );
			}
		}

		/// <summary>
		/// Pairs controls with functions by position: with three functions and three controls,
		/// control i receives mapped function i. A count mismatch is logged and nothing is
		/// assigned, unless this is the blank group, whose controls all receive noFunctionId.
		/// Controls for which ControlGroup.UpdateStub returns true are skipped, and nothing is done
		/// when the control group is disconnected from its controls.
		/// </summary>
		internal void FindToolbox( ControlGroup controlGroup ) {
			bool flag = IsBlank();
			if( NumFunctions != controlGroup.NumControls && !flag ) {
				trace.TraceEvent( TraceEventType.Error, 0, "FunctionGroup {0} has {1} Function(s), ControlGroup {2} needs {3}", Id, NumFunctions, controlGroup.Id, controlGroup.NumControls );
				return;
			}
			if( !controlGroup.DisconnectedFromControls ) {
				IReadOnlyList< ControlId > readOnlyList = controlGroup.GetControlIds();
				// Mapped once here, so each control gets the current MapFunctionId result; left
				// null for the blank group, which never reads it.
				FunctionId[] array = !flag ? GetMappedFunctionIds().ToArray() : null;
				for( int index = 0; index < readOnlyList.Count; index++ ) {
					ControlId controlId = readOnlyList[index];
					if( !ControlGroup.UpdateStub( controlId ) ) {
						Singleton<GroupManager>.Instance.GroupContentAssigner.SortVector( controlId, flag ? noFunctionId : array[index] );
					}
				}
			}
		}

		private void AssignContainedGroups( ControlGroup controlGroup ) {
			// Resolving here freezes the child list, so AddFunctionGroup calls after the first
			// assignment are refused.
			EnsureContainedGroupsResolved();
			bool flag = IsBlank();
			if( NumFunctionGroups != controlGroup.NumControlGroups && !flag ) {
				trace.TraceEvent( TraceEventType.Error, 0, "FunctionGroup {0} has {1} group(s), ControlGroup {2} needs {3}", Id, NumFunctionGroups, controlGroup.Id, controlGroup.NumControlGroups );
				return;
			}
			IReadOnlyList< ControlGroup > readOnlyList = controlGroup.EditSymbol();
			// The blank group passes itself to every child control group, whatever their number.
			if( flag ) {
				foreach( ControlGroup current in readOnlyList ) {
					Singleton<GroupManager>.Instance.Assign( current, blankFunctionGroup );
				}
			}
			else {
				// Zip pairs children by position; the counts were checked equal above.
				IEnumerable< BitmapToken< ControlGroup, FunctionGroup > > enumerable = readOnlyList.Zip( containedGroups, ( containedControlGroup, containedFunctionGroup ) => new BitmapToken< ControlGroup, FunctionGroup >( containedControlGroup, containedFunctionGroup ) );
				bool flag2 = false;
				bool flag3 = false;
				foreach( BitmapToken<ControlGroup, FunctionGroup> current2 in enumerable ) {
					// Null entries only set flags, so every valid pair is still assigned before a
					// single error is logged.
					if(current2.containedControlGroup == null) {
						flag2 = true;
					}
					else if(current2.containedFunctionGroup == null) {
						flag3 = true;
					}
					else {
						Singleton<GroupManager>.Instance.Assign( current2.containedControlGroup, current2.containedFunctionGroup );
					}
				}
				if( flag2 | flag3 ) {
					// The message names Control, Function or both from the flags; for example,
					// only a null function child gives "Function".
					trace.TraceEvent( TraceEventType.Error, 0, "Missing {0} Group(s) whilst assigning {1} to {2}", flag2 ? ( flag3 ? "Function and Control" : "Control" ) : "Function", Id, controlGroup.Id );
				}
			}
		}

		private void ApplyToControlGroup( ControlGroup controlGroup ) {
			// Functions are applied before children.
			FindToolbox( controlGroup );
			AssignContainedGroups( controlGroup );
		}

		private void ReassignAllControlGroups() {
			// Only children are reassigned, since a swap changes children and not the function
			// list.
			foreach( ControlGroup current in controlGroups ) {
				AssignContainedGroups( current );
			}
		}

		protected void ApplyContainedFunctionsToAllControlGroups() {
			// Reapplies the current mapped functions to every recorded control group without
			// touching children.
			foreach( ControlGroup current in controlGroups ) {
				FindToolbox( current );
			}
		}

		public void Swap( string swapPoint, FunctionGroup newContainedGroup ) {
			lock( GroupManager.GroupContentLock ) {
				if( swapPoints == null ) {
					trace.TraceEvent( TraceEventType.Error, 0, "FunctionGroup {0} doesn't contain any SwapPoints, so failed to find SwapPoint \"{1}\"", Id, swapPoint );
				}
				else {
					int num;
					if( !swapPoints.TryGetValue( swapPoint, out num ) ) {
						trace.TraceEvent( TraceEventType.Error, 0, "Swap failed to find SwapPoint \"{0}\" in FunctionGroup {1}", swapPoint, Id );
					}
					else {
						if( newContainedGroup == null ) {
							trace.TraceEvent( TraceEventType.Error, 0, "Swapping NULL into SwapPoint \"{0}\" of group {1}", swapPoint, Id );
						}
						EnsureContainedGroupsResolved();
						// A slot already holding the same instance is left alone, so no control
						// group is reassigned.
						if( containedGroups[num] != newContainedGroup ) {
							containedGroups[num] = newContainedGroup;
							ReassignAllControlGroups();
						}
					}
				}
			}
		}

		public void Swap( string swapPoint, FunctionGroupId newContainedGroupId ) {
			FunctionGroup functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup( newContainedGroupId );
			if( functionGroup == null ) {
				trace.TraceEvent( TraceEventType.Error, 0, "Swap failed to find specified FunctionGroup: {0}", newContainedGroupId );
			}
			Swap( swapPoint, functionGroup );
		}

		/// <summary>
		/// Identity by default; a subclass can override it to translate each stored function id
		/// when it is read, applied or printed.
		/// </summary>
		protected virtual FunctionId MapFunctionId( FunctionId functionIdFromGroup ) {
			return functionIdFromGroup;
		}

		private void ResolveContainedGroups() {
			lock( GroupManager.GroupContentLock ) {
				// Rechecked under the lock, so if two callers pass the unlocked test in
				// EnsureContainedGroupsResolved together, only the first builds the array.
				if( pendingGroups != null ) {
					int count = pendingGroups.Count;
					containedGroups = new FunctionGroup[count];
					for( int i = 0; i < count; i++ ) {
						PendingGroupEntry entry = pendingGroups[i];
						FunctionGroup functionGroup = entry.group;
						if( functionGroup == null ) {
							functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup( entry.groupId );
							if( functionGroup == null ) {
								trace.TraceEvent( TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", entry.groupId );
							}
						}
						containedGroups[i] = functionGroup;
					}
					pendingGroups = null;
				}
			}
		}

		private void EnsureContainedGroupsResolved() {
			// Unlocked check; ResolveContainedGroups repeats the test under the lock.
			if( containedGroups == null ) {
				ResolveContainedGroups();
			}
		}

		/// <summary>
		/// Prints the runtime type, so a subclass shows its own type name.
		/// </summary>
		protected internal virtual void ShowInfo() {
			Console.WriteLine( "FunctionGroup Type: {0}", GetType() );
		}

		/// <summary>
		/// Prints the ids of the control groups this group is applied to, or None.
		/// </summary>
		internal void LoadTextFile() {
			lock( GroupManager.GroupContentLock ) {
				Console.WriteLine( "Currently assigned to ControlGroup(s):" );
				if( !controlGroups.Any<ControlGroup>() ) {
					Console.WriteLine( " None" );
				}
				else {
					foreach( ControlGroup current in controlGroups ) {
						Console.WriteLine( " {0}", current.Id );
					}
				}
			}
		}

		/// <summary>
		/// Prints each function id, with its mapped form when MapFunctionId changes it, then each
		/// child with any swap point name; an unresolved child shows as MISSING.
		/// </summary>
		internal void AllocateMemory() {
			lock( GroupManager.GroupContentLock ) {
				Console.WriteLine( "Contains Functions:" );
				if( !functionIds.Any<FunctionId>() ) {
					Console.WriteLine( " None" );
				}
				else {
					foreach( FunctionId current in functionIds ) {
						Console.WriteLine( " {0}", current );
						if( !current.Equals( MapFunctionId( current ) ) ) {
							Console.WriteLine( "  (mapped to {0})", MapFunctionId( current ) );
						}
					}
				}
				Console.WriteLine();
				Console.WriteLine( "Contains Function Groups:" );
				// Printing resolves the children, which also stops later AddFunctionGroup calls
				// from taking effect.
				EnsureContainedGroupsResolved();
				if( !containedGroups.Any<FunctionGroup>() ) {
					Console.WriteLine( " None" );
				}
				else {
					for( int i = 0; i < containedGroups.Length; i++ ) {
						FunctionGroup functionGroup = containedGroups[i];
						string text = string.Empty;
						KeyValuePair<string, int> keyValuePair;
						if( swapPoints != null && swapPoints.Any( entry => entry.Value == i ) ) {
							keyValuePair = swapPoints.First( entry => entry.Value == i );
							text = " (SwapPoint \"" + keyValuePair.Key + "\")";
						}
						Console.WriteLine( " {0}{1}", functionGroup == null || functionGroup.Id == null ? "MISSING" : functionGroup.Id.ToString(), text );
					}
				}
			}
		}

		internal void AllocateToolbar() {
			lock( GroupManager.GroupContentLock ) {
				Console.WriteLine( "Contains Swap Points:" );
				if( swapPoints == null || !swapPoints.Any<KeyValuePair<string, int>>() ) {
					Console.WriteLine( " None" );
				}
				else {
					// Resolved here as a side effect too, so each swap point can show its current
					// slot contents.
					EnsureContainedGroupsResolved();
					foreach( KeyValuePair<string, int> current in swapPoints ) {
						Console.WriteLine( " \"{0}\", pos {1}, currently {2}", current.Key, current.Value, containedGroups[current.Value] );
					}
				}
			}
		}

		public override string ToString() {
			// object.ToString gives the full type name, so the output is that name followed by "
			// ID: " and the id.
			StringBuilder stringBuilder = new StringBuilder(base.ToString(), 128);
			stringBuilder.Append(" ID: ").Append(Id);
			return stringBuilder.ToString();
		}
	}
}
