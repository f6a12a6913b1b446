using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The de-noiser's range selector (DeNoiserRange). It starts at Full (0), as the de-noiser process starts
    /// at range 0; range legends as the de-noiser copy BitmapSet.
    /// </summary>
    internal class PartitionSerializer : EnumGenericFunction<DeNoiserRange>
    {
        private static readonly EnumValueEventArgs<DeNoiserRange> defaultValue = EnumValueEventArgs<DeNoiserRange>.GetEnumValueEventArgs(DeNoiserRange.Full);
        private readonly AssistantSettings block;

        public PartitionSerializer(string nameToken, int regular, AssignerRegularity regularity, int subIndex, AssistantSettings block)
            : base(defaultValue, null, false)
        {
            this.block = block;
            SetFunctions(new EnumGenericAssignerFunction<DeNoiserRange>(nameToken, regularity, regular, subIndex, StandardLegends.DynRangeLegends, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            AssistantSettings.rootFont.TraceEvent(TraceEventType.Verbose, 0, "DeNoiserRangeFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            block.CloneToolbox();
        }
    }
}
