/*
 * Exposes the ambisonics order, an AmbisonicsOrder defaulting to Second, as an enum function owned
 * by a MenuItemContext. The constructor stores the owner before registering an enum assigner, a
 * snapshot storage that reads the owner's AutoSection, and a master/slave link. UpdateHardware
 * forwards to the owner's CleanForm.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class AmbisonicsDecoder2OrderFunction : EnumGenericFunction<AmbisonicsOrder>
    {
        /// <summary>
        /// The short label "Ord" is also the first entry in StreamLoader's label list.
        /// </summary>
        internal static readonly string[] nextCategory = { "Ord", "Order" };
        public static readonly EnumValueEventArgs<AmbisonicsOrder> optionsToken
            = EnumValueEventArgs<AmbisonicsOrder>.GetEnumValueEventArgs(AmbisonicsOrder.Second);
        private readonly MenuItemContext parent;

        public AmbisonicsDecoder2OrderFunction(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, MenuItemContext activeNames)
            : base(optionsToken)
        {
            parent = activeNames;

            SetFunctions(new EnumGenericAssignerFunction<AmbisonicsOrder>(nameToken, reasonCount,
                syncObjectLength, activeKeywords, nextCategory, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, parent.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.CleanForm();
        }
    }
}
