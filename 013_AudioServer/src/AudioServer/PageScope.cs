/*
 * Holds a bandwidth knob value for a PackageFactory, between 0.5 and 10 with a default of 2, saved
 * in the owner's snapshot section and linked to its master. Each hardware update calls the owner's
 * ReplaceRegistry without passing the value, so the owner must read it back from this object.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.Settings;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class PageScope : RealGenericFunction
    {
        private readonly PackageFactory owner;
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(2);

        public PageScope(string name, AssignerRegularity regularity, int channel, int slot,
                 PackageFactory owner)
            : base(defaultValue, 0.5, 10, double.NaN, double.NaN )
        {
            // Must be assigned before SetFunctions, because the storage reads owner.AutoSection
            // through this field.
            this.owner = owner;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, slot, DisplayAs.KnobBandwidth,
                StandardLegends.BandwidthLegends, this, false, ScaleType.Linear,
                double.NaN, double.NaN, 1, DisplayUnits.Db, KnobGenericAssignerFunction.LinkBehaviour.LinkOnMultiChFunction, false),
                new SnapshotStorageGenericStorage(this, this.owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.ReplaceRegistry();
        }
    }
}
