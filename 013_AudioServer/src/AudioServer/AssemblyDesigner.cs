/*
 * Holds one real-valued level for the down-mixer's talkback dim and exposes it on a knob labelled
 * "Dim" or "TB Dim". The constructor builds three parts around the value: the knob assigner,
 * snapshot storage tied to the block's AutoSection, and master/slave link grouping. When the
 * hardware side must be refreshed, UpdateHardware calls ExitPath on the block passed in at
 * construction. That block is stored once and never replaced.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AssemblyDesigner : RealGenericFunction
    {
        /// <summary>
        /// One static default value of 0.0 is shared by every instance as the starting value handed
        /// to the base class.
        /// </summary>
        private static readonly RealValueEventArgs s_defaultValue = new RealValueEventArgs(0.0);
        private readonly PluginStream m_downMixerBlock;

        private static readonly string[] kTalkbackDimIdEntries = {"Dim", "TB Dim"};

        public AssemblyDesigner(string id, AssignerRegularity assigner, int sessionId, int index, PluginStream downMixerBlock) 
            : base(s_defaultValue, -10000.0, 0.0, -85.0, Double.NaN, false)
        {
            // Stored before SetFunctions runs, because the storage built there reads AutoSection
            // from the same block.
            m_downMixerBlock = downMixerBlock;
            // Assigner will be a Pot, with a label showing parameter value plus dB unit
            SetFunctions(new KnobGenericAssignerFunction(id, assigner, sessionId, index, DisplayAs.DisplayAsRegularityAndRegular, kTalkbackDimIdEntries, this, false,
                                                         ScaleType.Linear, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown,
                                                         KnobGenericAssignerFunction.LinkBehaviour.Auto, false, false, 1.0),
                         new SnapshotStorageGenericStorage(this, downMixerBlock.AutoSection, null),
                         new LinkToMasterSlaveGenericGrouping(this));
        }
        
        #region GenericFunction

        /// <summary>
        /// Any change to the dim value reaches the block only through this call.
        /// </summary>
        protected override void UpdateHardware()
        {
            m_downMixerBlock.ExitPath();
        }

        #endregion //GenericFunction
    }
}
