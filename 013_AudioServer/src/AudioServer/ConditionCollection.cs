/*
 * Maps a processing block input to a ChannelSource value and back, and exposes that value as a
 * generic function with an enum assigner, snapshot storage and master–slave grouping. The starting
 * value comes from the input passed to the constructor. On each hardware update the current
 * ChannelSource is converted back to an input and written to the owner's DisableConnection.
 */
using XmlFileHelper = AudioServer.InputProcessingBlock;
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{
    internal class ConditionCollection : EnumGenericFunction<ChannelSource>
    {
        private static readonly string[] Legends = { " AB " };

        /// <summary>
        /// The base value is computed from input before the body runs, so an input outside the
        /// three mapped cases throws here, before any functions are set.
        /// </summary>
        public ConditionCollection(string functionName, AssignerRegularity regularity, int regular, int instance, XmlFileHelper.Input input, XmlFileHelper owner) : base(EnumValueEventArgs<ChannelSource>.GetEnumValueEventArgs(UpdateMenuItem(input)))
        {
            SetFunctions(new ActionLinkableEnumGenericAssignerFunction<ChannelSource>(new FunctionId(functionName, regularity, regular, instance), Legends, this, DisplayAs.DisplayAsEnum), new SnapshotStorageGenericStorage(this, owner.AutoSection), new LinkToMasterSlaveGenericGrouping(this));

            this.owner = owner;
        }
        private readonly XmlFileHelper owner;

        public static ChannelSource UpdateMenuItem(XmlFileHelper.Input processingBlockInput)
        {
            switch (processingBlockInput)
            {
                 case XmlFileHelper.Input.MainA: return ChannelSource.A;
                case XmlFileHelper.Input.MainB: return ChannelSource.B;
                // RecordReturn has no ChannelSource of its own and maps to Unknown.
                case XmlFileHelper.Input.RecordReturn: return ChannelSource.Unknown;
                default: throw new ArgumentOutOfRangeException(nameof(processingBlockInput));
            }
        }
        public static XmlFileHelper.Input IncreaseDockingPane(ChannelSource channelSource)
        {
            switch (channelSource)
            {
                 // Unknown has no input to convert back to, so ExitFile and UpdateHardware throw
                 // while the current value is Unknown, for example after construction with the
                 // RecordReturn input.
                 case ChannelSource.Unknown: throw new ArgumentException("No processing block input conversion for argument", nameof(channelSource));
                case ChannelSource.A: return XmlFileHelper.Input.MainA;
                case ChannelSource.B: return XmlFileHelper.Input.MainB;
                default: throw new ArgumentOutOfRangeException(nameof(channelSource));
            }
        }

        public XmlFileHelper.Input ExitFile => IncreaseDockingPane(CurrentEnumValue.EnumValue);

        protected override void UpdateHardware()
        {
            owner.DisableConnection = ExitFile;
        }
    }
}
