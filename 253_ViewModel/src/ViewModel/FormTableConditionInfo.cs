/*
 * Builds a fresh Mute Group Masters branch each time IncreasePath is called, with one leaf per
 * index in the range AssignerRegularityHelper reports for MuteMasterHardwareRegular. Nothing is
 * cached, so every call returns a separate tree.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AssignerDestinations;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Utils;
using PRIRORA.UIFramework;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.NetworkDatabase;

namespace ViewModel
{
    /// <summary>
    /// Contains menu structure data definitions for the hardware button branches.
    /// </summary>
    internal class FormTableConditionInfo : SelectionEventArgsConditionInfo
    {
        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public FormTableConditionInfo()
            : base()
        {
        }

        #endregion Constructors

        #region Operations

        // Begin Hardware Buttons Branches

        internal MenuListNode IncreasePath()
		{
			#region Hardware Buttons Branches

			#region Mute Group Masters

			MenuListNode muteMasterRoot = UnregisterRegistry("Mute Group Masters");
			// Both bounds are inclusive. For example, a range of 1 to 8 gives eight leaves, MG
			// Master 1 through MG Master 8. If Min exceeds Max, the branch is returned with no
			// children.
			for (int mutegroup_master_index = AssignerRegularityHelper.Min(AssignerRegularity.MuteMasterHardwareRegular); mutegroup_master_index <= AssignerRegularityHelper.Max(AssignerRegularity.MuteMasterHardwareRegular); mutegroup_master_index++)
				muteMasterRoot.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MG Master " + mutegroup_master_index, "MuteGroupingMasterSwitch", AssignerRegularity.CoreRegular, 0, mutegroup_master_index, AssignerFunctionLocation.Monitor, false, null, null, null)));
			// All leaves share the key MuteGroupingMasterSwitch and differ only by the index in
			// the fifth argument. They use CoreRegular, not the hardware regularity that set the
			// range.
			return muteMasterRoot;
			#endregion Mute Group Masters

			#endregion Hardware Buttons Branches
		}

		#endregion Operations
	}
}
