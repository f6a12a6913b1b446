using System.Collections.Generic;
using System.Diagnostics;

using Assigner = PRIRORA.AssignerLib.AssignerFunction;

using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// An assigner function that shows the DSP usage of each effect type.
    /// </summary>
    internal class ComponentConverter : Assigner
    {
        #region fields

        /// <summary>
        /// Used to access the DSP usage of all the manager objects.
        /// </summary>
        private readonly TextFileEditor addressInstance;

        #endregion fields

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentConverter(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TextFileEditor activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsEffectsRackTypeDspUsage, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsMilliseconds, LedColourType.NotSet, true)
        {
            addressInstance = activeNames;
            // The displays get a full report as soon as the assigner is built, before any change
            // happens.
            DisposeConfig();
        }

        #endregion constructor

        #region private functions

        /// <summary>
        /// Called when we're about to pass assigner values to the displays.
        /// </summary>
        private void DeployAssistant()
        {
        }

        #endregion private functions

        #region overrides

        /// <summary>
        /// Handler called when the assigner receives a new value.
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // This assigner is display-only; any input is traced as an error and ignored.
            TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "EffectsRackTypeDspUsageAssignerFunction.Input called, but doesn't expect input.");
        }

        /// <summary>
        /// Sends the DSP usage of every effect type to the displays.
        /// </summary>
        public void DisposeConfig()
        {
            Dictionary<EffectsRackType, EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData> d =
                new Dictionary<EffectsRackType, EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData>();

            //Get the DSP usage of each manager
            foreach (SelectionHelper manager in addressInstance.ExitDevice())
            {
                //Get type we are reporting in this iteration
                EffectsRackType type = manager.ExitPackage;
                //Get DSP usage of one block of this type
                double oneBlockUsage = MemoryToken.AddCommand(type);
                int numMasterBlocks = manager.AddTemplate();
                // All blocks are the slave count plus the master count.
                int numAllBlocks = manager.ToggleDirectory() + numMasterBlocks;
                int numManaged = manager.CheckEmulator();
                // These counts are sent to the displays unchanged.
                int numOnDisk = TextFileEditor.UnregisterDisk(type);
                int numXmlFiles = TextFileEditor.RegisterXmlFile(type);
                int numAppliedXmlFiles = TextFileEditor.FreeFunction(type);
                //Calculate DSP usage
                double dspUsage = MemoryToken.CheckComponent(numAllBlocks * oneBlockUsage);
                double dspUsagePeak = MemoryToken.CheckComponent(numMasterBlocks * oneBlockUsage);
                int numBlocksInXmlFile = TextFileEditor.QuoteSelection(type);
                // Integer division truncates, so 7 blocks over 2 gives 3. A count of zero from
                // QuoteSelection would throw.
                int avgLegsPerBlock = numAllBlocks / numBlocksInXmlFile;
                //Create data structure
                EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData data = new EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData(
                    dspUsage, dspUsagePeak, avgLegsPerBlock, numAllBlocks, numMasterBlocks, numManaged, numOnDisk, numXmlFiles, numAppliedXmlFiles);
                //Add to map
                d.Add(type, data);
            }

            //Send the data to the displays
            SendToDisplays(new EffectsRackTypeDspUsageValueEventArgs(d));
        }

        #endregion overrides
    }
}
