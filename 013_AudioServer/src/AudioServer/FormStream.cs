/*
 * Provides the input-gain control of the graphic EQ block. It is a real-valued function with a
 * default of 0.0 and a range of -10 to 10, shown as a knob with the output-gain legends. It is
 * stored in snapshots with an offset and grouped relative to a master. When the hardware needs
 * refreshing, it hands the work to its owning WindowStream, whose DisposeMemory turns the current
 * dB value into a gain multiplier for the DSP process.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
    class FormStream : RealGenericFunction
    {
        private readonly WindowStream valuesToken;

        /// <summary>
        /// Shared default of 0.0 dB, which the owner converts to a multiplier of 1.0.
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0.0);

        public FormStream(string nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords,
            WindowStream activeNames)
            : base(optionsToken, -10.0, 10.0)
        {
            valuesToken = activeNames;

            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsString,
                StandardLegends.FxOutputGainLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));

        }

        private void DeployAssistant()
        {
        }

        // refresh non-slider controllers to make sure that any target control (switch) has the right value to start with
        protected override void UpdateHardware()
        {
            // Logs the value first, then pushes it to the DSP through the owner; the owner does
            // nothing if no DSP process is allocated.
            PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MEQOutputGainFunction: Update Hardware called with value {0}",
                CurrentRealValue.RealValue);
            // internal processing communication locked when this function is called
            valuesToken.DisposeMemory();
        }
    }
}
