using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The compressor auto make-up gain switch, default off; a change grays out or frees the make-up
    /// knob and writes the auto or the knob's make-up gain.
    /// </summary>
    internal class DynCompAutoMakeupGain : BoolGenericFunction
    {
        private readonly DynamicsProcessingBlock owner;

        public DynCompAutoMakeupGain(string name, AssignerRegularity regularity, int regular, int index, DynamicsProcessingBlock owner)
            : base(BoolValueEventArgs.False, false)
        {
            this.owner = owner;
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, StandardLegends.DynAutoMakeUpGainLegends, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.ManageAutoMakeupGain();
        }
    }
}
