namespace AudioServer
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AudioServer.CentreSectionLib;
    using PRIRORA.NetworkTypes;
    
    /// <summary>
    /// Changes the setting blocks as the transmission mode changes.
    /// </summary>
    internal class TransmissionModeSettingsSwitcher
    {
        /// <summary>
        /// Diagnostics trace source.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource("TransmissionModeSettingsSwitcher");

        /// <summary>
        /// Dictionary of available per-TransmissionMode TransmissionModeSettingsBlocks.
        /// </summary>
        private readonly Dictionary<TransmissionMode, ComponentDesigner> settingsBlocks = new Dictionary<TransmissionMode, ComponentDesigner>();

        /// <summary>
        /// Object used to determine the current mode of the linked system.
        /// </summary>
        private readonly IconResolver modeSource;

        #region Public constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public TransmissionModeSettingsSwitcher(AssignerRegularity regularity, int regular)
        {
            // The mode source is bound to the regularity and regular given, so the current block
            // follows that control's mode.
            modeSource = TempestCentreSection.EarlyAccess.InsertControl.AddCommand(regularity, regular);
        }

        #endregion




        /// <summary>
        /// Per-TransmissionMode stored TransmissionModeSettingsBlocks.
        /// </summary>
        public ComponentDesigner[] SettingsBlocks
        {
            // Returns a copy, so callers may enumerate it while blocks are added; order follows
            // the dictionary, not the mode list.
            get { return settingsBlocks.Values.ToArray(); }
        }
        
        #region Public methods
        
        /// <summary>
        /// Adds the existing TransmissionModeSettingsBlock to the Dictionary against its
        /// TransmissionMode.
        /// </summary>
        public void AddSettingsBlock(ComponentDesigner settingsBlock)
        {
            //  Now store the Block against its TransmissionMode:
            TransmissionMode modeType = settingsBlock.FreeTemplate;
            // Throws if a block for the same mode was already added, so each mode can hold only
            // one block.
            settingsBlocks.Add(modeType, settingsBlock);
        }
        
        /// <summary>
        /// Returns the stored settings block for the system's current TransmissionMode.
        /// </summary>
        public ComponentDesigner GetCurrentSettingsBlock()
        {
            ComponentDesigner stub;
            // The mode is read on every call, so the result tracks mode changes without any
            // notification.
            TransmissionMode currentMode = modeSource.OpenMemory;

            if (!settingsBlocks.TryGetValue(currentMode, out stub))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "No per-TransmissionMode TransmissionMOdeSettingsBlock stored for current mode {0}.", currentMode);
            }

            // Null when no block is stored for the current mode; the error is only logged, so
            // callers must cope with null.
            return stub;
        }

        #endregion
    }
}
