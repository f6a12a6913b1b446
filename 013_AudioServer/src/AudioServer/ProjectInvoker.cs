/*
 * Wraps a real-valued gain setting as a generic function starting at 0, driven by a knob assigner
 * labelled "C" and "C Level", stored in snapshots under the stream's AutoSection and grouped
 * master/slave. Each hardware update calls ResolveLine on the stored stream.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ProjectInvoker : RealGenericFunction
    {
        private readonly PluginStream valuesToken;

        public ProjectInvoker(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, PluginStream activeNames)
            : base(windowCount, -10000d, 10d, -85d, double.NaN, false)
        {
            valuesToken = activeNames;

            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, nextUri, this),
                                                            new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
                                                            new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Being static, it exists before the constructor hands it to the base as the starting
        /// value 0.
        /// </summary>
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0d);
        private static readonly string[] nextUri = new string[] { "C", "C Level" };

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            valuesToken.ResolveLine();
        }
    }
}
