/*
 * Exposes the AmbisonicsDecoderMode setting, defaulting to InPhase, as an enum function whose
 * owner is a MenuItemContext. The constructor keeps the owner and registers an enum assigner, a
 * snapshot storage on the owner's AutoSection, and a master/slave link. UpdateHardware passes
 * control to the owner's CloseDrive.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class DialogAttribute : EnumGenericFunction<AmbisonicsDecoderMode>
    {
        internal static readonly string[] nextCategory = { "Mode" };
        public static readonly EnumValueEventArgs<AmbisonicsDecoderMode> optionsToken
            = EnumValueEventArgs<AmbisonicsDecoderMode>.GetEnumValueEventArgs(AmbisonicsDecoderMode.InPhase);

        private readonly MenuItemContext parent;

        public DialogAttribute(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, MenuItemContext activeNames)
            : base(optionsToken)
        {
            // This is assigned first because the SetFunctions call reads AutoSection through this
            // field.
            parent = activeNames;

            SetFunctions(new EnumGenericAssignerFunction<AmbisonicsDecoderMode>(nameToken, reasonCount,
                syncObjectLength, activeKeywords, nextCategory, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, parent.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.CloseDrive();
        }
    }
}
