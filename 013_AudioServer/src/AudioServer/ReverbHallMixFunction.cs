/*
 * Knob function for the overall mix of the owning Stub: range 0 to 100, default 100, percent
 * display. The constructor hands this function to a knob assigner, to snapshot storage bound to
 * the block's AutoSection and to a relative grouping helper. UpdateHardware traces the value and
 * calls RebuildPartition to push it to the DSP.
 */
#region Using Directives

using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{

    /// <summary>
    /// ReverbHallMixFunction is an assigner function that sets the mix in the ReverbHall processing block
    /// </summary>
    internal class ReverbHallMixFunction : RealGenericFunction
    {
        #region Constants
        /// <summary>
        /// Default value of the function
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

        #endregion // Constants

        private Stub reverbBlock;

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ReverbHallMixFunction(string name, int channel, AssignerRegularity regularity,
             int offset, Stub block)
            : base(defaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.reverbBlock = block;

            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel,
                offset, DisplayAs.DisplayAsPercent, PRIRORA.DisplayUtils.StandardLegends.FxMixLegends,
                this), new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        #endregion // Constructor

        #region Method to call when changing the CurrentRealValue of the function

        protected override void UpdateHardware()
        {
            Stub.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "ReverbHallMixFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            // RebuildPartition divides the current value by 100 and writes it to Mix, so the
            // default 100 becomes 1.0. The write is skipped while no process is allocated.
            this.reverbBlock.RebuildPartition();
        }

        #endregion //Method to call when changing the CurrentRealValue of the function


    }
}
