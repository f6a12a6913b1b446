/*
 * Holds a boolean value, created with BoolValueEventArgs.False passed to the base constructor, and
 * copies it into AutoNullMasterAssignments on every attached RealVcaMasterSlaveGenericGrouping.
 * The switch assigner uses fixed legends, and the value is kept in showfile storage with no
 * grouping. ViewToolbox attaches a grouping and syncs it at once; UpdateHardware re-syncs all of
 * them only when the value changes.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class FileLayout : BoolGenericFunction
	{
		private static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.False;
		private bool outputHeader;
		private readonly List<RealVcaMasterSlaveGenericGrouping> generator = new List<RealVcaMasterSlaveGenericGrouping>();
		
		public FileLayout(
			string name,
			AssignerRegularity assignerRegularity, 
			int instanceNum,
			int controlIndex)
			: base(outputLength, false)
		{
			// The last-seen value starts at the initial value, so UpdateHardware acts only on a
			// real change.
			outputHeader = CurrentBoolValue.BoolValue;
			SetFunctions(
				new SwitchGenericAssignerFunction(
					name,
					assignerRegularity, 
					instanceNum,
					controlIndex,
					new[] { "Null", "AutoNull", "Group Auto-Null" }, 
					this),
				new ShowfileStorageGenericStorage(this, (GenericStorageProjectItemType)2),
				new NoGenericGrouping(this));
		}
		
		protected override void UpdateHardware()
		{
			var newBool = CurrentBoolValue.BoolValue;

			if (newBool != outputHeader)
			{
				outputHeader = newBool;
				foreach (var regular in generator)
					ResolveToolbar(regular);
			}
		}

		public void ViewToolbox(RealVcaMasterSlaveGenericGrouping func)
		{
			generator.Add(func);
			// Synced immediately so a new grouping matches the current value without waiting for a
			// change.
			ResolveToolbar(func);
		}

		private void ResolveToolbar(RealVcaMasterSlaveGenericGrouping regular)
		{
			regular.AutoNullMasterAssignments = CurrentBoolValue.BoolValue;
		}
	}
}
