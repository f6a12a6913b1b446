/*
 * Holds the down-mixer's tone on/off state as a boolean function, false by default, shown on a
 * switch labelled "Tone". It uses the same snapshot storage and master/slave grouping as the other
 * down-mixer parameters. Each hardware update calls ChangeProcess on the owning block, which
 * rebuilds the gains. There, tone on mutes the programme level and passes input slot 5 at unity.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ToolbarSettings : BoolGenericFunction
    {
        /// <summary>
        /// Tone starts switched off.
        /// </summary>
        private static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;
        private readonly AssistantHelper m_downMixerBlock;

        // ReSharper disable once InconsistentNaming
        private static readonly string[] kToneEnableIdEntries = {"Tone"};

        public ToolbarSettings(string id, AssignerRegularity assigner, int sessionId, int index, AssistantHelper downMixerBlock) 
            : base(s_defaultValue, false)
        {
            m_downMixerBlock = downMixerBlock;
            SetFunctions(
                new SwitchGenericAssignerFunction(id, assigner, sessionId, index, kToneEnableIdEntries, this),
                new SnapshotStorageGenericStorage(this, downMixerBlock.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        
        #region GenericFunction

        /// <summary>
        /// Any tone change reaches the DSP through this callback.
        /// </summary>
        protected override void UpdateHardware()
        {
            m_downMixerBlock.ChangeProcess();
        }
        #endregion //GenericFunction
    }
}
