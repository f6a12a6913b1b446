/*
 * A delay control for a delay processing block, held as an integer-valued real between 0.0 and
 * 192000.0 with a default of 0.0. The knob is shown as an integer in samples, snapshots use offset
 * storage, and master/slave links are followed. A hardware update is forwarded to the parent
 * block's UpdateDelay.
 */
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    #region Generic function classes
    internal class DelayFunction : IntRealGenericFunction
    {
        #region private members
        private readonly DelayProcessingBlock parentProcessingBlock;

        private static readonly string[] Legends = new string[] { "Dly", "Ref Dly", "Ref Delay" };

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        #endregion

        #region constructor
        public DelayFunction(string id, AssignerRegularity regularity, int regular, int userData, DelayProcessingBlock parentProcessingBlock)
            : base(defaultValue, 0.0, 192000.0)
        {
            this.parentProcessingBlock = parentProcessingBlock;

            // The knob is built into a local first so its display units can be set before it is
            // handed to SetFunctions.
            KnobGenericAssignerFunction knob = new KnobGenericAssignerFunction(id, regularity, regular, userData,
                DisplayAs.Integer,
                Legends,
                this,
                false,
                ScaleType.Linear,
                double.NaN,
                double.NaN,
                0.2);
            knob.SetDisplayUnits(DisplayUnits.Samples, true);

            SetFunctions(
                knob,
                new OffsetRealSnapshotStorageGenericStorage(this, parentProcessingBlock.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion

        protected override void UpdateHardware()
        {
            // The parent block reads this function's value and writes the delay to the DSP.
            this.parentProcessingBlock.UpdateDelay();
        }
    }
    #endregion
}
