/*
 * Knob function for a value from 0 to 100, shown as a percent, with a default of 50; the owning
 * Stub uses it as its ER/verb mix. The constructor attaches a knob assigner, snapshot storage
 * bound to the block's AutoSection and a relative grouping helper, each referring back to this
 * function. UpdateHardware traces the value at Verbose level, then calls InsertAssistant, which
 * divides it by 100 and writes it to ErMix.
 */
#region Using Directives

using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{

    /// <summary>
    /// ReverbHallERVerbMixFunction is an assigner function that sets the ER verb mix in the ReverbHall processing block
    /// </summary>
    internal class MenuItemSet : RealGenericFunction
    {
        #region Constants
        /// <summary>
        /// Default value of the function
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50);

        #endregion // Constants

        private Stub reverbBlock;

        #region Constructor
        /// <summary>
        /// Constructor 
        /// </summary>
        public MenuItemSet(string name, int channel, AssignerRegularity regularity,
            int offset, Stub block)
            : base(defaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.reverbBlock = block;

            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel,
                offset, DisplayAs.DisplayAsPercent, PRIRORA.DisplayUtils.StandardLegends.ReverbERVerbMixLegends,
                this), new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        #endregion // Constructor

        #region Method to call when changing the CurrentRealValue of the function

        protected override void UpdateHardware()
        {
            Stub.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "ReverbHallERVerbMixFunction: Update Hardware called with value {0}",
                this.CurrentRealValue);

            // InsertAssistant reads CurrentRealValue itself and does nothing while no process is
            // allocated. The default 50 is written as 0.5.
            this.reverbBlock.InsertAssistant();
        }

        #endregion //Method to call when changing the CurrentRealValue of the function

    }
}
