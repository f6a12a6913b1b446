/*
 * Real knob function for an encoder block, ranging from 0.1 to 10 with a default of 1. It is shown
 * radially on a logarithmic scale with Dist and Distance legends, stored in snapshots and grouped
 * by relative offset.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Address;
using PRIRORA.GenericFunctionLib.Functions;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class RegistryLoader : RealGenericFunction
    {
        /// <summary>
        /// In the shown code this is used only to supply the block's AutoSection for snapshot
        /// storage.
        /// </summary>
        private readonly DomainResolver encoderBlock;

        public RegistryLoader(string name, AssignerRegularity regularity, int regular,
            int index, DomainResolver block)
            : base(defaultValue, 0.1, 10, double.NaN, double.NaN, false)
        {
            encoderBlock = block;

            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular,
                    index, DisplayAs.Radial, legends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN,
                    1, DisplayUnits.GenericUnit, KnobGenericAssignerFunction.LinkBehaviour.None, false, false, 1),
                new OffsetRealSnapshotStorageGenericStorage(this, encoderBlock.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] legends =
        {
            "Dist",
            "Distance",
        };

        /// <summary>
        /// The default of 1 lies inside 0.1 to 10; a logarithmic scale needs a positive lower
        /// bound, and 0.1 provides it.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1);

        protected override void UpdateHardware()
        {
        }
    }
}
