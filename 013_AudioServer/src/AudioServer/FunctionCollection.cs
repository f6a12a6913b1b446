/*
 * Exposes input normalisation, an AmbisonicsNormalisation defaulting to SemiNormalised3D, as an
 * enum function owned by a RegistryEventArgs. The snapshot storage is bound to a separately passed
 * AutoSection instead of one read from the owner, so construction never reads the owner.
 * UpdateHardware forwards to the owner's SelectIcon.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class FunctionCollection : EnumGenericFunction<AmbisonicsNormalisation>
    {
        internal static readonly string[] nextCategory = { "Norm", "In Norm", "Input Norm" };
        public static readonly EnumValueEventArgs<AmbisonicsNormalisation> optionsToken
            = EnumValueEventArgs<AmbisonicsNormalisation>.GetEnumValueEventArgs(AmbisonicsNormalisation.SemiNormalised3D);

        private readonly RegistryEventArgs parent;

        public FunctionCollection(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, RegistryEventArgs activeNames,
            AutoSection colorEnabled)
            : base(optionsToken)
        {
            parent = activeNames;

            // colorEnabled is the storage target, and parent is used only in UpdateHardware.
            SetFunctions(new EnumGenericAssignerFunction<AmbisonicsNormalisation>(nameToken, reasonCount,
                syncObjectLength, activeKeywords, nextCategory, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, colorEnabled), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.SelectIcon();
        }
    }
}
