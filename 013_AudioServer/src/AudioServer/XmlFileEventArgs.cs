/*
 * Real-valued frequency knob with the frequency legends on a logarithmic scale, default 1000.0
 * within 20.0 to 20000.0. Its hardware update calls ConnectXmlFile on the parent block.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal class XmlFileEventArgs : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1000.0);

        private readonly AssistantStream parentBlock;

        public XmlFileEventArgs(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames)
            : base(defaultValue, 20.0, 20000.0, double.NaN, double.NaN, false)
        {
            // Set before SetFunctions because the storage reads parentBlock.AutoSection.
            parentBlock = activeNames;

            // Factor is used in the link behaviour, the storage and the grouping alike, where the
            // time and Q knobs use Offset in all three.
            base.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsFreq, StandardLegends.FreqLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Factor, false, false, 1.0), new FactorRealSnapshotStorageGenericStorage(this, parentBlock.AutoSection), new FactorRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            parentBlock.ConnectXmlFile();
        }
    }
}
