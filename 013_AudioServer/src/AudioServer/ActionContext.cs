/*
 * Holds a boolean value, created with BoolValueEventArgs.True passed to the base constructor, and
 * pushes it to every attached FunctionStream through BuildControl. The constructor wires in a
 * switch assigner with the caller's state labels, showfile storage and no grouping. AttachEmulator
 * adds a stream and syncs it at once; UpdateHardware re-syncs all attached streams, but only when
 * the value differs from the last one seen.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ActionContext : BoolGenericFunction
	{
		private bool outputHeader;
		private static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.True;
		private readonly List<FunctionStream> activeNames = new List<FunctionStream>();

		public ActionContext(
			string name, 
			AssignerRegularity assignerRegularity,
			int instanceNum, 
			int controlIndex,
			string[] states,
			GenericStorageProjectItemType type = GenericStorageProjectItemType.NoToken)
			: base(outputLength, false)
		{
			// Seeds the last-seen value so that UpdateHardware reacts only to a real change, not
			// to the initial value.
			outputHeader = CurrentBoolValue.BoolValue;
			SetFunctions(
				new SwitchGenericAssignerFunction(
					name, 
					assignerRegularity,
					instanceNum, 
					controlIndex, 
					states, 
					this), 
				new ShowfileStorageGenericStorage(this, type),
				new NoGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			var newBool = CurrentBoolValue.BoolValue;

			if (newBool != outputHeader)
			{
				outputHeader = newBool;
				foreach (var regular in activeNames)
					ToggleTextFile(regular);
			}
		}

		public void AttachEmulator(FunctionStream func)
		{
			activeNames.Add(func);
			// Synced immediately so a newly attached stream does not wait for the next value
			// change.
			ToggleTextFile(func);
		}

		private void ToggleTextFile(FunctionStream regular)
		{
			regular.BuildControl(CurrentBoolValue.BoolValue);
		}
	}
}
