/*
 * Defines the up-mixer's surround level control, a real value that starts at 0 and passes the -6.0
 * to 6.0 pair to the base. It is shown as a percent knob with its own legends, is stored in plain
 * rather than offset snapshots of the block's AutoSection, and is grouped by link-to-master.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using DisplayUtils = PRIRORA.DisplayUtils.StandardLegends;

namespace AudioServer
{
    class ToolbarContext : RealGenericFunction
    {
        #region Fields and Properties
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        private readonly UpMixerBlock _upMixerBlock;
        private static readonly string[] _alternateLegend = { "Surr", "Surround", "Surround Level" };
        #endregion // Fields and Properties

        #region Constructors
        public ToolbarContext(string name, AssignerRegularity regularity, int regular, int index, UpMixerBlock upMixerBlock)
            : base(DefaultValue, -6.0, 6.0, Double.NaN, Double.NaN, false) 
        {
            _upMixerBlock = upMixerBlock;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsPercent, _alternateLegend, this, false),
                new SnapshotStorageGenericStorage(this, _upMixerBlock.AutoSection), 
                new LinkToMasterSlaveGenericGrouping(this) 
            );
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// ToggleMemory converts this value from decibels to gain and writes it to the engine
        /// process as SurroundGain; it does nothing while no process is allocated.
        /// </summary>
        protected override void UpdateHardware()
        {
            _upMixerBlock.ToggleMemory();
        }
        #endregion
    }
}
