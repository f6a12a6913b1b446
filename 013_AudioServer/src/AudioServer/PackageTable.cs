/*
 * Publishes two DSP usage readings, a usage value and a reserve value, to displays as an
 * output-only assigner function. The constructor fixes the display style, units and green LED, and
 * stores the editor that supplies the readings. It then sends one display event at once.
 */
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class PackageTable : AssignerFunction
    {
        /// <summary>
        /// Must be assigned before DisposeConfig runs, because that method reads both values from
        /// it.
        /// </summary>
        private readonly TextFileEditor addressInstance;

        public PackageTable(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TextFileEditor activeNames)
            : base(
                nameToken,
                reasonCount,
                syncObjectLength,
                activeKeywords,
                DisplayAs.DisplayAsEffectsRackDspUsage,
                null,
                InputValidity.InputInvalid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.Green,
                true
                )
        {
            // Store owner reference 
            this.addressInstance = activeNames;
            
            // Initialise function
            DisposeConfig();
        }

        void DeployAssistant()
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            // The base constructor marks input invalid, so a call here only traces an error with
            // event id 0.
            TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "EffectsRackDspUsageAssignerFunction.Input called, but doesn't expect input");
        }

        /// <summary>
        /// Each call re-reads both values and sends a fresh event, so calling it again refreshes
        /// the displays.
        /// </summary>
        public void DisposeConfig ()
        {
            // Read the DSP usage scalable values
            var dspUsageValueFunc     = MemoryToken.CheckComponent(addressInstance.OrderProcess);
            var dspUsageReserveValueFunc = MemoryToken.CheckComponent(addressInstance.EditDockingPane);

            // Display events
            this.SendToDisplays(new EffectsRackDspUsageValueEventArgs(dspUsageValueFunc, dspUsageReserveValueFunc));
        }
    }
}
