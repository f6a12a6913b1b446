/*
 * Builds a per-channel function group named GlobalBayFunctions and nests inside it a per-console
 * group holding five selected-path functions, all given the same location.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig {
	internal partial class BayGroups : AssignerGroups.GroupBuilder
	{
		private FunctionGroupId GetGlobalBayFunctionGroupId(string groupName)
		{
			// Every id from this helper differs only by name, since the regularity is always
			// PerChan and the numeric arguments are fixed.
			return new FunctionGroupId(groupName, AssignerRegularity.PerChan, 1, 0);
		}

		private void BuildGlobalFunctionGroups()
		{
			var globalBayFunctionGroupId = GetGlobalBayFunctionGroupId("GlobalBayFunctions");
			var globalBayFunctionGroup = new AssignerGroups.FunctionGroup(globalBayFunctionGroupId);

			// One location value is shared by all five functions below, so changing it moves them
			// together.
			var globalInternalFunctionLocation = AssignerFunctionLocation.Here;

			// This child group uses PerConsole regularity while its parent uses PerChan.
			var selectedPathFunctions = new AssignerGroups.FunctionGroup("BaySelectedPathFunctions", AssignerRegularity.PerConsole, 0, 0);
			globalBayFunctionGroup.AddFunctionGroup(selectedPathFunctions);

			selectedPathFunctions.AddFunction("MasterSelectedPath", location: globalInternalFunctionLocation);

			selectedPathFunctions.AddFunction("BayPopup.DecrementSelectedPath", location: globalInternalFunctionLocation);
			selectedPathFunctions.AddFunction("MasterSelectedPathShortFormatRegularity", location: globalInternalFunctionLocation);
			selectedPathFunctions.AddFunction("MasterSelectedPathLongFormatRegular", location: globalInternalFunctionLocation);
			selectedPathFunctions.AddFunction("BayPopup.IncrementSelectedPath", location: globalInternalFunctionLocation);
		}
	}
}
