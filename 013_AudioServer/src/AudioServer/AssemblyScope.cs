using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// The Downward and Gate External Sidechain enable switch.
    /// </summary>
    internal class AssemblyScope : BoolGenericFunction
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AssemblyScope(string name, AssignerRegularity regularity, int regular, int subIndex, ToolboxLayout owner)
            : base(DefaultValue, false)
        {
            // The switch, snapshot storage and master/slave grouping are all bound to this
            // function, and storage is keyed by the owner's AutoSection.
            this.SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, subIndex, StandardLegends.ExtSidechainLegends, this), new SnapshotStorageGenericStorage(this, owner.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
            this.owner = owner;
        }

        /// <summary>
        /// Off by default, so the external sidechain is disabled until the switch is set.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        #endregion

        private readonly ToolboxLayout owner;

        /// <summary>
        /// Called when the hardware is to be updated; passes the update on to the owning function.
        /// </summary>
        protected override void UpdateHardware()
        {
            ToolboxLayout.windowCount.TraceEvent(TraceEventType.Verbose, 0, "RackGateExternalSidechainFunction: Update Hardware called with value {0}", this.CurrentBoolValue);
            // The owner, not this switch, writes the new state to hardware.
            this.owner.BatchBuildForm();
        }
    }
}
