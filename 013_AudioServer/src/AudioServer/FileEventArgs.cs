/*
 * A 0 to 100 mix knob function owned by a ChorusStereoBlock. It is built like the guitar chorus
 * knobs but uses the standard mix legends. Each hardware update traces the value through the
 * stereo block's logger and then asks the block to recompute its mix.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    internal class FileEventArgs : RealGenericFunction
    {
        /// <summary>
        /// The default of 100 starts the knob at the top of its 0 to 100 range, unlike the tone and
        /// width knobs, which start at 50.
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(100.0);

        private ChorusStereoBlock nodeEnabled;

        public FileEventArgs(string nameToken, int reasonCount,
            AssignerRegularity syncObjectLength, int activeKeywords, ChorusStereoBlock activeNames)
            : base(optionsToken, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.nodeEnabled = activeNames;
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
                    DisplayAs.DisplayAsReal,
                    PRIRORA.DisplayUtils.StandardLegends.FxMixLegends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            ChorusStereoBlock.logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "ChorusStereoMixFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            this.nodeEnabled.UpdateMix();
        }
    }
}
