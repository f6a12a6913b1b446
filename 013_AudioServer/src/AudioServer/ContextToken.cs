/*
 * Holds the down-mixer's surround trim as a real value shown in dB on a knob labelled "LsRs" or
 * "Ls Rs". The constructor wires the knob, snapshot storage on the block's AutoSection and
 * master/slave grouping. On each hardware update it calls FindOptions on the owning
 * AssistantHelper. That method logs the value and rebuilds all gains, where this trim scales the
 * surround input slots.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ContextToken : RealGenericFunction
    {
        /// <summary>
        /// Starting value 0.0, shared by all instances.
        /// </summary>
        private static readonly RealValueEventArgs s_defaultValue = new RealValueEventArgs(0.0);
        private readonly AssistantHelper m_downMixerBlock;

        private static readonly string[] kSurroundTrimIdEntries = {"LsRs", "Ls Rs"};

        public ContextToken(string id, AssignerRegularity assigner, int sessionId, int index, AssistantHelper downMixerBlock) 
            : base(s_defaultValue, -10000.0, 10.0, -85.0, Double.NaN, false)
        {
            m_downMixerBlock = downMixerBlock;
            // Assigner will be a Pot, with a label showing parameter value plus dB unit
            SetFunctions(new KnobGenericAssignerFunction(id, assigner, sessionId, index, DisplayAs.Number, kSurroundTrimIdEntries, this, false,
                                                         ScaleType.Linear, Double.NaN, Double.NaN, 1.0, DisplayUnits.dB,
                                                         KnobGenericAssignerFunction.LinkBehaviour.Normal, false, false, 1.0),
                new SnapshotStorageGenericStorage(this, downMixerBlock.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        
        #region GenericFunction

        /// <summary>
        /// The surround trim only reaches the DSP through this callback, which rebuilds the whole
        /// gain matrix.
        /// </summary>
        protected override void UpdateHardware()
        {
            m_downMixerBlock.FindOptions();
        }

        #endregion //GenericFunction
    }
}
