/*
 * Defines a tilt parameter for a DeploymentContext owner: a real knob from -90 to +90 shown in
 * degrees, with default 0. The front or rear legends are picked by isRear, which is fixed at
 * construction. The value is stored per snapshot through the owner's AutoSection and uses a plain
 * link-to-master grouping rather than the offset-relative one. On each change it calls CheckEditor
 * with isRear, so one owner method serves both the front and rear instances.
 */
using PRIRORA.Assigner;
using PRIRORA.AssignerLib.GenericFunctionModels;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using ScaleType = PRIRORA.NetworkTypes.ScaleType;

namespace AudioServer
{
    class AspectSettings : RealGenericFunction
    {
        private static readonly string[] frontUri = {"FTlt", "F Tilt", "Front Tilt"};
        private static readonly string[] rearUri = {"RTlt", "R Tilt", "Rear Tilt"};
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        public AspectSettings(string id, AssignerRegularity regularity, int regular, int resetId, DeploymentContext appProcBlk, bool isRear)
            : base(defaultValue, -90, 90, double.NaN, double.NaN)
        {
            this.appProcBlk = appProcBlk;
            this.isRear = isRear;
            SetFunctions(
                // assigner function
                new KnobGenericAssignerFunction(id, regularity, regular, resetId,
                    DisplayAs.Degrees, isRear ? rearUri : frontUri, this),
                // storage
                new OffsetRealSnapshotStorageGenericStorage(this, appProcBlk.AutoSection),
                // linkToMasteringSlave
                new LinkToMasterSlaveGenericGrouping(this)
                );
        }

        readonly DeploymentContext appProcBlk;
        readonly bool isRear;

        // Called whenever this function changes
        protected override void UpdateHardware()
        {
            appProcBlk.CheckEditor(isRear);
        }
    }
}
