/*
 * A bias control for a DC input bias processing block. It holds a single real value with a shared
 * default of 0.25 and shows it as a momentary on/off knob with the single legend "Bias". The value
 * is kept in the parent's snapshot section and follows master/slave links. When the value must
 * reach hardware, this class writes nothing itself and asks the parent block to recompute and send
 * the bias.
 */
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    #region Generic function classes
    internal class DcInputBiasFunction : RealGenericFunction
    {
        #region private members
        /// <summary>
        /// Owning block. It supplies the AutoSection for snapshot storage and receives the
        /// UpdateBias call, so it must be non-null when the constructor runs.
        /// </summary>
        private DcInputBiasProcessingBlock parentProcessingBlock;

        private static readonly string[] Legends = new string[] { "Bias" };

        /// <summary>
        /// A single static instance shared as the default by every DcInputBiasFunction.
        /// </summary>
        private static RealValueEventArgs defaultValue = new RealValueEventArgs(0.25);
        #endregion

        #region constructor
        public DcInputBiasFunction(string id, AssignerRegularity regularity, int regular, int userData, DcInputBiasProcessingBlock parentProcessingBlock)
            : base(defaultValue, 0, 1)
        {
            this.parentProcessingBlock = parentProcessingBlock;

            SetFunctions(
                new KnobGenericAssignerFunction(id, regularity, regular, userData,
                    DisplayAs.MomentaryOnOff,
                    Legends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.None,
                    KnobGenericAssignerFunction.LinkBehaviour.Normal,
                    false,
                    true
                    ),
                new SnapshotStorageGenericStorage(this, parentProcessingBlock.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region private methods
        #endregion

        #region public interface
        #endregion

        protected override void UpdateHardware()
        {
            // All hardware writing for the bias happens in the parent block, so this override only
            // forwards the request.
            parentProcessingBlock.UpdateBias();
        }
    }

    #endregion

}
