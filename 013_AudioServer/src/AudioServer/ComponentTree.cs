/*
 * Exposes the multi-speaker decoder type, an AmbisonicsMultiSpeakerDecoderType defaulting to
 * Emigrator, as an enum function owned by a NetworkTable. Construction stores the owner and then
 * registers an enum assigner, a snapshot storage on the owner's AutoSection, and a master/slave
 * link. UpdateHardware forwards to UpdateMultiSpeakerDecoderType.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class ComponentTree : EnumGenericFunction<AmbisonicsMultiSpeakerDecoderType>
    {
        /// <summary>
        /// Three label variants, from shortest to longest, are passed to the assigner.
        /// </summary>
        internal static readonly string[] nextCategory = { "Type", "Decoder Type", "Multi-Speaker Decoder Type" };
        public static readonly EnumValueEventArgs<AmbisonicsMultiSpeakerDecoderType> optionsToken
            = EnumValueEventArgs<AmbisonicsMultiSpeakerDecoderType>.GetEnumValueEventArgs(AmbisonicsMultiSpeakerDecoderType.Emigrator);
        
        private readonly NetworkTable parent;

        public ComponentTree(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, NetworkTable activeNames)
            : base(optionsToken)
        {
            // This is set before SetFunctions because parent.AutoSection is read there.
            parent = activeNames;

            SetFunctions(new EnumGenericAssignerFunction<AmbisonicsMultiSpeakerDecoderType>(nameToken, reasonCount,
                syncObjectLength, activeKeywords, nextCategory, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, parent.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.UpdateMultiSpeakerDecoderType();
        }
    }
}
