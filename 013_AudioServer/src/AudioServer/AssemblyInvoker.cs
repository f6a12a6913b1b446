/*
 * Exposes one AmbisonicsDecoderMultiSpeakerFormat setting, defaulting to Standard404, as an enum
 * function owned by a MenuItemContext. The constructor stores the owner and then hands the base
 * three parts: an enum assigner, a snapshot storage bound to the owner's AutoSection, and a
 * master/slave link. UpdateHardware passes control to the owner's ResolveForm.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class AssemblyInvoker : EnumGenericFunction<AmbisonicsDecoderMultiSpeakerFormat>
    {
        /// <summary>
        /// These label variants go to the assigner and are internal, so other classes can read
        /// them.
        /// </summary>
        internal static readonly string[] nextCategory = { "Frmt", "Format" };
        public static readonly EnumValueEventArgs<AmbisonicsDecoderMultiSpeakerFormat> optionsToken
            = EnumValueEventArgs<AmbisonicsDecoderMultiSpeakerFormat>.GetEnumValueEventArgs(AmbisonicsDecoderMultiSpeakerFormat.Standard404);
        
        private readonly MenuItemContext parent;

        public AssemblyInvoker(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, MenuItemContext activeNames)
            : base(optionsToken)
        {
            // This must run before SetFunctions, which reads AutoSection through this field.
            parent = activeNames;

            SetFunctions(new EnumGenericAssignerFunction<AmbisonicsDecoderMultiSpeakerFormat>(nameToken, reasonCount,
                syncObjectLength, activeKeywords, nextCategory, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, parent.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.ResolveForm();
        }
    }
}
