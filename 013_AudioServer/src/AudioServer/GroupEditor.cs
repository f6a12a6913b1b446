/*
 * Knob function for a value from 0 to 100, shown as a percent with damping-high legends, with a
 * default of 40. The constructor joins it to a knob assigner, to snapshot storage bound to the
 * block's AutoSection and to a relative grouping helper. UpdateHardware calls the block's
 * SplitGroup, which writes the value × 0.01 to VerbHighDamp.
 */
#region Using Directives

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    internal class GroupEditor : RealGenericFunction
    {
        #region Constants
        /// <summary>
        /// Value to pass in from Parameter Editor settings
        /// </summary>
        private readonly static RealValueEventArgs defaultValue = new RealValueEventArgs(40);

        #endregion // Constants

        private readonly Stub reverbBlock;

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public GroupEditor(string name, int channel, AssignerRegularity regularity,
            int offset, Stub block)
            : base(defaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.reverbBlock = block;

            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel,
                offset, DisplayAs.DisplayAsPercent, new string[] { "DmpH", "Damp Hi", "Rev Damp Hi" },
                this), new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        #endregion // Constructor

        #region Method to call when changing the CurrentRealValue of the function

        protected override void UpdateHardware()
        {
            // SplitGroup reads CurrentRealValue itself, so nothing is passed. The default 40 is
            // written as about 0.4.
            this.reverbBlock.SplitGroup();
        }

        #endregion //Method to call when changing the CurrentRealValue of the function


    }
}
