using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The dynamics block's compressor threshold knob (written from AssistantStream, its caller):
    /// range and default of the compressor threshold of DynamicsSection.cs, -48..0 dB, -32 dB; a
    /// change writes the threshold through the block.
    /// </summary>
    internal class ConnectionScope : RealGenericFunction
    {
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(-32.0);

        private readonly AssistantStream rootUserData;

        public ConnectionScope(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames)
            : base(windowCount, -48.0, 0.0, double.NaN, double.NaN, false)
        {
            this.rootUserData = activeNames;
            this.SetFunctions(
                new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain,
                    StandardLegends.DynThresholdLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            this.rootUserData.RebuildTreeNode();
        }
    }
}
