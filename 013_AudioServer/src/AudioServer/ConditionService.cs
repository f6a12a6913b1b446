/*
 * Gain knob for the Ambisonics encoder block: a real value from -32 to 32 with a default of 0,
 * shown as a filled section with the standard gain legends on a linear scale. It is stored in
 * snapshots through the block's AutoSection and grouped by relative offset. Each hardware update
 * calls the block's RegisterStream, which passes the current value through DBToGain and writes it
 * to the encoder process.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Address;
using PRIRORA.GenericFunctionLib.Functions;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ConditionService : RealGenericFunction
    {
        /// <summary>
        /// Kept so UpdateHardware can reach the owning block's gain update, and to supply the
        /// AutoSection for snapshot storage.
        /// </summary>
        private readonly DomainResolver encoderBlock;

        public ConditionService(string name, AssignerRegularity regularity, int regular,
            int index, DomainResolver block)
            : base(defaultValue, -32, 32, double.NaN, double.NaN, false)
        {
            encoderBlock = block;

            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular,
                    index, DisplayAs.FilledSection, StandardLegends.GainLegends, this, false, ScaleType.Linear,
                    double.NaN, double.NaN, 1, DisplayUnits.GenericUnit, KnobGenericAssignerFunction.LinkBehaviour.None, false,
                    false, 1),
                new OffsetRealSnapshotStorageGenericStorage(this, encoderBlock.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// One instance shared by every gain knob as the base default; 0 sits in the middle of the
        /// -32 to 32 range.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        protected override void UpdateHardware()
        {
            encoderBlock.RegisterStream();
        }
    }
}
