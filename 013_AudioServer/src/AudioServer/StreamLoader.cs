/*
 * Exposes input component ordering, an AmbisonicsComponentOrdering defaulting to
 * AmbisonicChannelNumber, as an enum function owned by a RegistryEventArgs. Like
 * FunctionCollection, it takes its AutoSection as a separate argument for the snapshot storage. It
 * keeps the owner only to call TestToolbar from UpdateHardware.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class StreamLoader : EnumGenericFunction<AmbisonicsComponentOrdering>
    {
        /// <summary>
        /// The short label "Ord" is the same as the first label of AmbisonicsDecoder2OrderFunction.
        /// </summary>
        internal static readonly string[] nextCategory = { "Ord", "In Order", "Input Order" };
        public static readonly EnumValueEventArgs<AmbisonicsComponentOrdering> optionsToken
            = EnumValueEventArgs<AmbisonicsComponentOrdering>.GetEnumValueEventArgs(AmbisonicsComponentOrdering.AmbisonicChannelNumber);

        private readonly RegistryEventArgs parent;

        public StreamLoader(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, RegistryEventArgs activeNames,
            AutoSection colorEnabled)
            : base(optionsToken)
        {
            parent = activeNames;

            SetFunctions(new EnumGenericAssignerFunction<AmbisonicsComponentOrdering>(nameToken, reasonCount,
                syncObjectLength, activeKeywords, nextCategory, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, colorEnabled), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.TestToolbar();
        }
    }
}
