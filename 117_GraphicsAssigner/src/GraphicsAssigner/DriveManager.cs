/*
 * Maps soft-key function ids to the functions currently assigned to each soft-key index, and keeps
 * one read-only label function per index. DisposeOutline is the lookup path: ids named "SoftKey()"
 * are swapped for the assigned function, and all other ids pass through unchanged. CloseWindow
 * writes the assignments, RebuildCondition writes the labels, and UnregisterTextFile resets both.
 * A label can only be set once SearchToolbar has created it. Both dictionaries are read and
 * written under syncRoot, while SendValue and RegisterQueue are called after the lock is released.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
	public class DriveManager : PartitionEventArgs, AssemblyFactory
	{
		public DriveManager (FunctionGroupId groupId)
			: base (groupId)
		{
		}

		public DriveManager (string name, AssignerRegularity regularity, int regular, int index)
			: this (new FunctionGroupId (name, regularity, regular, index))
		{}

		private const string softKeyFunctionName = "SoftKey()";
		private static readonly NetworkFunctionId noFunction = new NetworkFunctionId (CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.Remote);
		/// <summary>
		/// Keyed by soft-key index. DisposeOutline reads it, CloseWindow adds or removes entries,
		/// and UnregisterTextFile clears it.
		/// </summary>
		private readonly Dictionary<int, NetworkFunctionId> softKeyFunctions = new Dictionary<int, NetworkFunctionId> ();
		/// <summary>
		/// Entries are created lazily by SearchToolbar and never removed; UnregisterTextFile only
		/// blanks their values.
		/// </summary>
		private readonly Dictionary<int, ReadonlyStringAssignerFunction> softKeyLabels = new Dictionary<int, ReadonlyStringAssignerFunction> ();
		private readonly object syncRoot = new object ();
		private static readonly string[] softKeyLabelLegends = new[] { "SoftKeyLabelLegend" };
		/// <summary>
		/// Resolves a "SoftKey()" id through its Index: for example, index 2 with no assignment
		/// yields the remote no-function id rather than the original id.
		/// </summary>
		protected override NetworkFunctionId DisposeOutline (NetworkFunctionId functionId)
		{
			lock (syncRoot) {
				if (functionId.Name.Equals (softKeyFunctionName)) {
					return softKeyFunctions.ContainsKey (functionId.Index)
						? softKeyFunctions [functionId.Index]
						: noFunction;
				}
			}
			return functionId;
		}

	    public void TestEmulator (int index)
		{
			// Uses the "SoftKey()" name, so DisposeOutline later resolves this index to whatever
			// CloseWindow assigned.
			NavigateStream (softKeyFunctionName, AssignerRegularity.Remote, 0, index);
		}

		public void SearchToolbar (int index)
		{
			ReadonlyStringAssignerFunction readonlyStringAssignerFunction;

			lock (syncRoot) {
				if (!softKeyLabels.TryGetValue (index, out readonlyStringAssignerFunction)) {
					// The label name is the FreeLine name followed by "SoftKeyLabel" and the index
					// (index 3 ends in "SoftKeyLabel3"), and it starts with an empty value.
					readonlyStringAssignerFunction = new ReadonlyStringAssignerFunction (FreeLine.Name + "SoftKeyLabel" + index,
					                                                                      FreeLine.Regularity, FreeLine.Regular, FreeLine.Index,
					                                                                      string.Empty, softKeyLabelLegends);
					softKeyLabels.Add (index, readonlyStringAssignerFunction);
				}
			}
			// The label is passed to NavigateStream on every call, whether it was just created or
			// already existed.
			NavigateStream (new NetworkFunctionId (readonlyStringAssignerFunction.Id, AssignerFunctionLocation.Remote));
		}

		/// <summary>
		/// A null function removes the assignment, so DisposeOutline then returns the no-function
		/// id. The result is always true.
		/// </summary>
		public bool CloseWindow (int index, NetworkFunctionId function, bool refresh = true)
		{
			lock (syncRoot) {
				if (function != null) {
					softKeyFunctions [index] = function;
				}
				else {
					softKeyFunctions.Remove (index);
				}
			}
			if (refresh) {
				RegisterQueue ();
			}
			return true;
		}

		public bool RebuildCondition (int index, string label, bool refresh = true)
		{
			ReadonlyStringAssignerFunction readonlyStringAssignerFunction;
			lock (syncRoot) {
				// Looks the label up without creating it, so a label for an index never passed to
				// SearchToolbar is dropped, yet true is still returned.
				softKeyLabels.TryGetValue (index, out readonlyStringAssignerFunction);
			}
			if (readonlyStringAssignerFunction != null) {
				readonlyStringAssignerFunction.SendValue (label);
			}
			if (refresh) {
				RegisterQueue ();
			}
			return true;
		}

		public void UnregisterTextFile ()
		{
			ReadonlyStringAssignerFunction[] readonlyStringAssignerFunctions;
			lock (syncRoot) {
				softKeyFunctions.Clear ();
				// Copies the labels under the lock so that SendValue runs outside it.
				readonlyStringAssignerFunctions = softKeyLabels.Values.ToArray ();
			}
			foreach (ReadonlyStringAssignerFunction readonlyStringAssignerFunction in readonlyStringAssignerFunctions) {
				readonlyStringAssignerFunction.SendValue (string.Empty);
			}
			RegisterQueue ();
		}
	}
}
