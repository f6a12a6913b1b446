using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Address;
using PRIRORA.GenericFunctionLib.Functions;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Rotation knob for the ambisonics block, ranging from -180 to 180 with a default of 0 and
    /// shown with the AmbiRot display on a linear scale. It is stored in AutoSection snapshots.
    /// Unlike the offset-grouped knobs, it uses link-to master/slave grouping. Each hardware update
    /// calls the block's DisconnectAssembly, passing no value.
    /// </summary>
    internal class ViewDictionary : RealGenericFunction
    {
        private readonly ConditionContext ambisonicsBlock;

        public ViewDictionary(string name, AssignerRegularity regularity, int regular,
            int index, ConditionContext block)
            : base(defaultValue, -180, 180, double.NaN, double.NaN, false)
        {
            ambisonicsBlock = block;

            // The flag after LinkBehaviour.None is true here, while the other knobs shown pass
            // false.
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular,
                    index, DisplayAs.AmbiRot, legends, this, false, ScaleType.Linear, double.NaN, double.NaN,
                    1, DisplayUnits.GenericUnit, KnobGenericAssignerFunction.LinkBehaviour.None, true, false, 1),
                new OffsetRealSnapshotStorageGenericStorage(this, ambisonicsBlock.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] legends =
        {
            "Rot",
            "Rotation",
            "Mic Rotation",
        };

        /// <summary>
        /// A default of 0 sits at the centre of the symmetric -180 to 180 range.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        protected override void UpdateHardware()
        {
            ambisonicsBlock.DisconnectAssembly();
        }
    }
}
