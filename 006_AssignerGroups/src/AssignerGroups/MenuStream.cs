using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups {

/// <summary>
/// A group for functions. MenuStreams may be nested to an extent.
/// </summary>
public class MenuStream {
	/// <summary>
	/// Represents a MenuStream that is still to be resolved, either by its id or by reference.
	/// </summary>
	private class PendingGroup {
		public FunctionGroupId GroupId;
		public MenuStream Group;

		///Default Constructor
		public PendingGroup() { }
	}

	/// <summary>
	/// Identity of this group, fixed at construction and used in every trace message.
	/// </summary>
	private readonly FunctionGroupId groupId;
	private readonly List<NetworkFunctionId> functionIds = new List<NetworkFunctionId>();
	/// <summary>
	/// Holds groups added before resolution; set to null once resolved, after which no more groups
	/// can be added.
	/// </summary>
	private List<PendingGroup> pendingGroups = new List<PendingGroup>();
	/// <summary>
	/// Stays null until pending groups are resolved; its positions match the order in which groups
	/// were added.
	/// </summary>
	private MenuStream[] groups;
	private readonly List<RegistryTree> assignedTo = new List<RegistryTree>();
	/// <summary>
	/// Maps each swap name to a position in groups; created only on the first named add.
	/// </summary>
	private Dictionary<string, int> swapPoints;
	private static readonly SeverityTraceSource trace = new SeverityTraceSource("FunctionGroup", true);
	
	/// <Summary>
	/// Initializes a new instance of the MenuStream.
	/// </Summary>
	/// <param name="groupId">
	/// The unique ID of the MenuStream.
	/// </param>
	public
	MenuStream(FunctionGroupId groupId) {
		this.groupId = groupId;
		// Registers the new instance with the shared MenuService while the constructor runs,
		// before any member is added.
		Singleton<MenuService>.Instance.SplitBuilderAndTestStream(this);
	}

	/// <summary>
	/// Creates a new instance of MenuStream.
	/// </summary>
	/// <param name="guid">
	/// Unique ID within the scope of a Endpoint.
	/// </param>
	/// <param name="regularity">
	/// The regularity this MenuStream is to manage.
	/// </param>
	/// <param name="regular">
	/// The regular value this MenuStream is to manage.
	/// </param>
	/// <param name="index">
	/// The index this MenuStream is to manage.
	/// </param>
	public MenuStream(string guid, AssignerRegularity regularity, int regular, int index) :
		this(new FunctionGroupId(guid, regularity, regular, index)) { }

	/// <summary>
	/// Gets the unique FunctionGroupId of this MenuStream.
	/// </summary>
	public FunctionGroupId CloneDevice {
		get { return groupId; }
	}

	/// <summary>
	/// Returns how many functions are in this MenuStream.
	/// </summary>
	public int ExtractQueue {
		get { return functionIds.Count; }
	}

	/// <summary>
	/// Returns how many function groups are inside this group, including the swappable points.
	/// </summary>
	public int CloneServer {
		get {
			// Guarded by the shared lock because groups and pendingGroups swap state during
			// resolution; before resolution the pending count is reported.
			bool lockTaken = false;
			try {
				Monitor.Enter(MenuService.categoryEnabled, ref lockTaken);
				return groups == null ? pendingGroups.Count : groups.Length;
			} finally {
				if(lockTaken)
					Monitor.Exit(MenuService.categoryEnabled);
			}
		}
	}

	/// <summary>
	/// Yields the FunctionIds as mapped by FormatDomain.
	/// </summary>
	private IEnumerable<NetworkFunctionId> GetMappedFunctionIds() {
		return functionIds.Select(FormatDomain);
	}

	/// <summary>
	/// Adds a Function.
	/// </summary>
	/// <param name="guid">
	/// The ID of the function.
	/// </param>
	/// <param name="regularity">
	/// The regularity, defaults to the one of this MenuStream.
	/// </param>
	/// <param name="regular">
	/// The regular value, defaults to the one of this MenuStream.
	/// </param>
	/// <param name="index">
	/// The index, defaults to the one of this MenuStream.
	/// </param>
	/// <param name="location">
	/// The location of the function.
	/// </param>
	/// <returns>
	/// Returns itself for chaining.
	/// </returns>
	public MenuStream FindMenu(string guid, AssignerRegularity? regularity = null, int? regular = null, int? index = null, AssignerFunctionLocation location = AssignerFunctionLocation.Content) {
		// Parts left null fall back to this group's own id, e.g. a call with only guid gets this
		// group's regularity, regular value and index.
		FindMenu(new NetworkFunctionId(guid, regularity ?? this.CloneDevice.Regularity, regular ?? this.CloneDevice.Regular, index ?? this.CloneDevice.Index, location));
		return this;
	}

	/// <summary>
	/// Adds a NetworkFunctionId.
	/// </summary>
	/// <param name="functionId">
	/// The NetworkFunctionId.
	/// </param>
	/// <returns>
	/// Returns itself for chaining.
	/// </returns>
	public MenuStream FindMenu(NetworkFunctionId functionId) {
		bool lockExcuted = false;
		try {
			Monitor.Enter(MenuService.categoryEnabled, ref lockExcuted);
			// Once assigned to any tree the function list is frozen; later adds are only traced
			// and dropped.
			if(assignedTo.Any())
				trace.TraceEvent(TraceEventType.Error, 0, "Cannot add {0} to group {1} as group already assigned", functionId, CloneDevice);
			else
				functionIds.Add(NetworkFunctionId.Intern(functionId));
		} finally {
			if(lockExcuted)
				Monitor.Exit(MenuService.categoryEnabled);
		}
		return this;
	}

	/// <summary>
	/// Adds a FunctionId.
	/// </summary>
	/// <param name="functionId">
	/// The FunctionId.
	/// </param>
	/// <returns>
	/// Returns itself for chaining.
	/// </returns>
	public MenuStream FindMenu(FunctionId functionId) {
		FindMenu(new NetworkFunctionId(functionId, AssignerFunctionLocation.Content));
		return this;
	}
	
	/// <summary>
	/// Adds a MenuStream.
	/// </summary>
	/// <param name="id">
	/// The FunctionGroupId of MenuStream to add.
	/// </param>
	/// <param name="swapName">
	/// The name of the swappable point for the group.
	/// </param>
	/// <returns>
	/// Returns itself for chaining.
	/// </returns>
	public MenuStream DetachDrive(FunctionGroupId id, string swapName = null) {
		AddPendingGroup(id, null, swapName);
		return this;
	}

	/// <summary>
	/// Adds a MenuStream.
	/// </summary>
	/// <param name="guid">
	/// The ID of the MenuStream to add.
	/// </param>
	/// <param name="regularity">
	/// The regularity of the MenuStream to add, defaults to the one of this MenuStream.
	/// </param>
	/// <param name="regular">
	/// The regular value of the MenuStream to add, defaults to the one of this MenuStream.
	/// </param>
	/// <param name="index">
	/// The index of the MenuStream to add, defaults to the one of this MenuStream.
	/// </param>
	/// <param name="swapName">
	/// The name of the swappable point for the group.
	/// </param>
	/// <returns>
	/// Returns itself for chaining.
	/// </returns>
	public MenuStream DetachDrive(string guid, AssignerRegularity? regularity = null, int? regular = null, int? index = null, string swapName = null) {
		DetachDrive(new FunctionGroupId(guid, regularity ?? this.CloneDevice.Regularity, regular ?? this.CloneDevice.Regular, index ?? this.CloneDevice.Index), swapName);
		return this;
	}

	/// <summary>
	/// Adds a MenuStream.
	/// </summary>
	/// <param name="group">
	/// The MenuStream to add.
	/// </param>
	/// <param name="swapName">
	/// The name of the swappable point for the group.
	/// </param>
	/// <returns>
	/// Returns itself for chaining.
	/// </returns>
	public MenuStream DetachDrive(MenuStream group, string swapName = null) {
		AddPendingGroup(null, group, swapName);
		return this;
	}

	/// <summary>
	/// Exactly one of id or group is set; resolution looks up by id only when group is null.
	/// </summary>
	private void AddPendingGroup(FunctionGroupId id, MenuStream group, string swapName) {
		bool lockExcuted = false;
		try {
			Monitor.Enter(MenuService.categoryEnabled, ref lockExcuted);
			// A null list means resolution already ran, so the add is traced and ignored.
			if(this.pendingGroups == null) {
				trace.TraceEvent(TraceEventType.Error, 0,
					"Cannot add group {0} to group {1} as it has already been processed.", id, this.CloneDevice);
			} else {
				this.pendingGroups.Add(new PendingGroup { GroupId = id, Group = group });

				if(!Object.ReferenceEquals(swapName, null)) {
					if(swapPoints == null) {
						swapPoints = new Dictionary<string, int>();
					}
					// The swap point records the index of the entry just added, which becomes its
					// index in groups after resolution.
					int pos = pendingGroups.Count - 1;
					try {
						swapPoints.Add(swapName, pos);
					} catch(ArgumentException) {
						trace.TraceEvent(TraceEventType.Error, 0,
							"Failed to add swap point {0} to FunctionGroup {1} as it's a duplicate.",
							swapName, CloneDevice);
					}
				}
			}
		} finally {
			if(lockExcuted)
				Monitor.Exit(MenuService.categoryEnabled);
		}
	}

	/// <summary>
	/// Assigns the MenuStream to the given RegistryTree.
	/// </summary>
	internal void CopyNetwork(RegistryTree registryTree) {
		bool lockExcuted = false;
		try {
			Monitor.Enter(MenuService.categoryEnabled, ref lockExcuted);
			// The tree is recorded before pushing, so the function list is frozen before
			// assignment starts.
			assignedTo.Add(registryTree);
		} finally {
			if(lockExcuted)
				Monitor.Exit(MenuService.categoryEnabled);
		}
		// Called outside the lock; AssignTo takes the lock itself through the member calls it
		// makes.
		AssignTo(registryTree);
	}

	internal void DetachAction(RegistryTree registryTree) {
		bool lockExcuted = false;
		try {
			Monitor.Enter(MenuService.categoryEnabled, ref lockExcuted);
			assignedTo.Remove(registryTree);
		} finally {
			if(lockExcuted)
				Monitor.Exit(MenuService.categoryEnabled);
		}
	}

	/// <summary>
	/// Pushes mapped function ids to the tree's control ids in order; a count mismatch pushes
	/// nothing.
	/// </summary>
	internal void RegisterSymbol(RegistryTree registryTree) {
		IEnumerable<NetworkFunctionId> FunctionIds;
		
		IEnumerable<NetworkControlId> controlledFunctionIds;
		IEnumerable<BookmarkTree<NetworkControlId, NetworkFunctionId>> vectorized;
		
		if(ExtractQueue != registryTree.SortForm) {
			trace.TraceEvent(TraceEventType.Error, 0,
				"FunctionGroup {0} has {1} Function(s), ControlGroup {2} needs {3}",
				CloneDevice, ExtractQueue, registryTree.DisconnectDialog, registryTree.SortForm);
			return;
		}

		if(!registryTree.QuoteSymbol) {
			FunctionIds = GetMappedFunctionIds();

			controlledFunctionIds = registryTree.SplitStub();
			// Zip pairs by position, so the n-th control gets the n-th mapped function; counts
			// were checked equal above.
			vectorized = controlledFunctionIds.Zip(FunctionIds, (cfid, fid) => new BookmarkTree<NetworkControlId, NetworkFunctionId>(cfid, fid));
			foreach(var pair in vectorized) {
				// Control ids for which RebuildImage is true are skipped and keep their current
				// content.
				if(!RegistryTree.RebuildImage(pair.controlId))
					Singleton<MenuService>.Instance.GroupContentAssigner.UnregisterEditor(pair.controlId, pair.functionId);
			}
		}
	}

	private void AssignGroups(RegistryTree registryTree) {
		// Resolution must run first so CloneServer reports the resolved length and groups is not
		// null.
		EnsureGroupsResolved();
		
		IEnumerable<RegistryTree> windowControls;
		IEnumerable<MenuStream> allies;
		IEnumerable<MenuAttribute<RegistryTree, MenuStream>> vectorized;
		
		// The number of contained groups must match the tree's child count exactly, or nothing is
		// assigned.
		if(CloneServer != registryTree.LoadWindow) {
			trace.TraceEvent(TraceEventType.Error, 0,
				"FunctionGroup {0} has {1} group(s), ControlGroup {2} needs {3}",
				CloneDevice, CloneServer, registryTree.DisconnectDialog, registryTree.LoadWindow);
			return;
		}

		windowControls = registryTree.DeleteToolbox();
		
		allies = groups;
		vectorized = windowControls.Zip(allies, (wc, ag) => new MenuAttribute<RegistryTree, MenuStream>(wc, ag));
		bool anyNullSubscribe = false, anyNullWindowControl = false;
		// Missing entries on either side are skipped; the rest are still assigned and one summary
		// error is traced afterwards.
		foreach(var pair in vectorized) {
			if(pair.containedControlGroup == null) {
				anyNullSubscribe = true;
			} else if(pair.containedFunctionGroup == null) {
				anyNullWindowControl = true;
			} else {
				Singleton<MenuService>.Instance.NavigateDomainAndTestStream(pair.containedControlGroup, pair.containedFunctionGroup);
			}
		}
		if(anyNullSubscribe || anyNullWindowControl) {
			trace.TraceEvent(TraceEventType.Error, 0,
				"Missing {0} Group(s) whilst assigning {1} to {2}",
				anyNullSubscribe ?
				(anyNullWindowControl ?
				"Function and Control" :
				"Control")
				: "Function",
				CloneDevice,
				registryTree.DisconnectDialog
			);
		}
	}

	private void AssignTo(RegistryTree registryTree) {
		RegisterSymbol(registryTree);
		AssignGroups(registryTree);
	}

	/// <summary>
	/// Assigns the contained groups again to every RegistryTree this MenuStream is assigned to.
	/// </summary>
	private void ReassignGroups() {
		foreach(RegistryTree registryTree in assignedTo) {
			AssignGroups(registryTree);
		}
	}
	/// <summary>
	/// Registers the functions again with every RegistryTree this MenuStream is assigned to.
	/// </summary>
	protected void DisconnectImage() {
		foreach(RegistryTree windowControl in assignedTo) {
			RegisterSymbol(windowControl);
		}
	}
	/// <summary>
	/// Swaps the given MenuStream into the named swap point.
	/// </summary>
	public void SelectActivity(string swapName, MenuStream group) {
		bool lockExcuted = false;
		try {
			Monitor.Enter(MenuService.categoryEnabled, ref lockExcuted);
			int pos;
			// Null swap points means no group was ever added with a name.
			if(swapPoints == null) {
				trace.TraceEvent(TraceEventType.Error, 0, "FunctionGroup {0} doesn't contain any SwapPoints, so failed to find SwapPoint \"{1}\"", CloneDevice, swapName);
			} else if(!swapPoints.TryGetValue(swapName, out pos)) {
				trace.TraceEvent(TraceEventType.Error, 0, "Swap failed to find SwapPoint \"{0}\" in FunctionGroup {1}", swapName, CloneDevice);
			} else {
				// A null group is traced yet still stored, leaving that position empty for later
				// assignments.
				if(group == null) {
					trace.TraceEvent(TraceEventType.Error, 0, "Swapping NULL into SwapPoint \"{0}\" of group {1}", swapName, CloneDevice);
				}
				EnsureGroupsResolved();
				// Assignment is repeated only when the stored group really changes.
				if(groups[pos] != group) {
					groups[pos] = group;
					ReassignGroups();
				}
			}
		} finally {
			if(lockExcuted)
				Monitor.Exit(MenuService.categoryEnabled);
		}
	}

	/// <summary>
	/// Swaps the MenuStream with the given id into the named swap point.
	/// </summary>
	public void SelectActivity(string swapName, FunctionGroupId id) {
		// A failed lookup is traced, then passed on as null, which empties the swap point.
		MenuStream functionGroup = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(id);
		if(functionGroup == null)
			trace.TraceEvent(TraceEventType.Error, 0, "Swap failed to find specified FunctionGroup: {0}", id);
		SelectActivity(swapName, functionGroup);
	}

	/// <summary>
	/// Hook for derived groups to change a function id before it is pushed or printed; by default
	/// ids pass through unchanged.
	/// </summary>
	protected virtual NetworkFunctionId FormatDomain(NetworkFunctionId functionId) {
		return functionId;
	}

	/// <summary>
	/// Resolves the pending groups such that the MenuStream is ready to be swapped and assigned.
	/// </summary>
	private void ResolvePendingGroups() {
		bool lockExcuted = false;
		try {
			Monitor.Enter(MenuService.categoryEnabled, ref lockExcuted);
			// Runs once: afterwards pendingGroups is null and later calls do nothing.
			if(pendingGroups != null) {
				int count = pendingGroups.Count;
				groups = new MenuStream[count];
				for(int index = 0; index < count; index++) {
					PendingGroup groupInfo = pendingGroups[index];
					MenuStream group = groupInfo.Group;
					if(ReferenceEquals(group, null)) {
						// Id-based entries are looked up only now, so the target group may be
						// created after it was added here.
						group = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(groupInfo.GroupId);
						if(ReferenceEquals(group, null)) {
							trace.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", groupInfo.GroupId);
						}
					}
					// A failed lookup leaves a null position rather than shrinking the array,
					// keeping swap-point positions valid.
					groups[index] = group;
				}
				pendingGroups = null;
			}
		} finally {
			if(lockExcuted)
				Monitor.Exit(MenuService.categoryEnabled);
		}
	}

	/// <summary>
	/// Resolves the pending groups if that has not happened yet.
	/// </summary>
	private void EnsureGroupsResolved() {
		// Checked without the lock; ResolvePendingGroups checks pendingGroups again under the
		// lock, so a second call does nothing.
		if(groups == null) {
			ResolvePendingGroups();
		}
	}

	protected internal virtual void ReduceFile() {
		Console.WriteLine("FunctionGroup Type: {0}", GetType());
	}

	internal void DetachBitmap() {
		bool lockExcuted = false;
		try {
			Monitor.Enter(MenuService.categoryEnabled, ref lockExcuted);
			Console.WriteLine("Currently assigned to ControlGroup(s):");
			if(!assignedTo.Any())
				Console.WriteLine(" None");
			else
				foreach(var windowControl in assignedTo)
					Console.WriteLine(" {0}", windowControl.DisconnectDialog);

		} finally {
			if(lockExcuted)
				Monitor.Exit(MenuService.categoryEnabled);
		}
	}

	internal void RebuildConfig() {
		bool lockExcuted = false;
		try {
			Monitor.Enter(MenuService.categoryEnabled, ref lockExcuted);
			Console.WriteLine("Contains Functions:");
			if(!functionIds.Any())
				Console.WriteLine(" None");
			else
				foreach(NetworkFunctionId functionId in functionIds) {
					Console.WriteLine(" {0}", functionId);
					if(!functionId.Equals(FormatDomain(functionId)))
						Console.WriteLine("  (mapped to {0})", FormatDomain(functionId));
				}

			Console.WriteLine();

			Console.WriteLine("Contains Function Groups:");

			// Printing forces resolution, so calling this debug output ends the phase in which
			// groups can be added.
			EnsureGroupsResolved();
			if(!groups.Any()) {
				Console.WriteLine(" None");
			} else {
				for(int index = 0; index < groups.Length; index++) {
					MenuStream functionGroup = groups[index];
					string extraInfo = String.Empty;
					if(swapPoints != null) {
						// Finds the swap name pointing at this position; names are unique, so at
						// most one can match.
						if(swapPoints.Any(p => p.Value == index)) {
							KeyValuePair<string, int> pair = swapPoints.First(p => p.Value == index);
							extraInfo = $" (SwapPoint \"{pair.Key}\")";
						}
					}
					// Empty positions from failed lookups or null swaps print as MISSING.
					Console.WriteLine(" {0}{1}", functionGroup != null && functionGroup.CloneDevice != null ? functionGroup.CloneDevice.ToString() : "MISSING", extraInfo);
				}
			}
		} finally {
			if(lockExcuted)
				Monitor.Exit(MenuService.categoryEnabled);
		}
	}

	internal void DisconnectSymbol() {
		bool lockExcuted = false;
		try {
			Monitor.Enter(MenuService.categoryEnabled, ref lockExcuted);
			Console.WriteLine("Contains Swap Points:");
			if(swapPoints == null || !swapPoints.Any()) {
				Console.WriteLine(" None");
			} else {
				// Resolved first because swap positions index into groups.
				EnsureGroupsResolved();
				foreach(var pair in swapPoints)
					Console.WriteLine(" \"{0}\", pos {1}, currently {2}", pair.Key, pair.Value, groups[pair.Value]);
			}
		} finally {
			if(lockExcuted)
				Monitor.Exit(MenuService.categoryEnabled);
		}
	}

	/// <summary>
	/// Returns a <see cref="System.String"/> that represents the current MenuStream.
	/// </summary>
	/// <returns>
	/// A <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
	/// </returns>
	public override string ToString() {
		var sb = new StringBuilder(base.ToString(), 128);
		sb.Append(" ID: ").Append(CloneDevice);
		return sb.ToString();
	}
}
}
