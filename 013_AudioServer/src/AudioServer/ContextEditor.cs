#region Using Directives

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{

    /// <summary>
    /// ReverbHallERPreDelayFunction is an assigner function that sets the PreDelay in the ReverbHall processing block
    /// </summary>
    internal class ContextEditor : RealGenericFunction
    {
        #region Constants
        /// <summary>
        /// Value to pass in from Parameter Editor settings
        /// </summary>
        private readonly static RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        #endregion // Constants

        private readonly Stub reverbBlock;

        #region constructor		

        /// <summary>
        /// Constructor takes reference to parameter store and owning ReverbHall DSP
        /// </summary>
        public ContextEditor(string name, int channel, AssignerRegularity regularity,
            int offset, Stub block)
            : base(defaultValue, 0.0, 160.0, double.NaN, double.NaN, false)
        {
            this.reverbBlock = block;

            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel,
                offset, DisplayAs.DisplayAsTime, PRIRORA.DisplayUtils.StandardLegends.ReverbPreDelayLegends,
                this, false, default(ScaleType), double.NaN, 55.0), new OffsetRealSnapshotStorageGenericStorage(this, reverbBlock.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        #endregion // constructor		

        #region Method to call when changing the CurrentRealValue of the function

        protected override void UpdateHardware()
        {
            // The same update also runs on a sample rate change, so the written sample count
            // always tracks both inputs.
            this.reverbBlock.EnableProcess();
        }

        #endregion //Method to call when changing the CurrentRealValue of the function
    }
}
