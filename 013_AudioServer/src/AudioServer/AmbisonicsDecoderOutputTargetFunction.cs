using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The ambisonics decoder block's output target (written from NetworkTable's calls, which no file held;
    /// as DialogEditor.cs's copy of the block has it in DirectoryTable.cs).
    /// </summary>
    class AmbisonicsDecoderOutputTargetFunction : EnumGenericFunction<AmbisonicsDecoderOutputTarget>
    {
        internal static readonly string[] nextCategory = { "Out", "Out Target", "Output Target" };

        /// <summary>
        /// The targets offered to assigned controls; the default comes first.
        /// </summary>
        internal static readonly AmbisonicsDecoderOutputTarget[] categorySet =
        {
            AmbisonicsDecoderOutputTarget.MultiSpeaker,
            AmbisonicsDecoderOutputTarget.Binaural
        };

        public static readonly EnumValueEventArgs<AmbisonicsDecoderOutputTarget> optionsToken
            = EnumValueEventArgs<AmbisonicsDecoderOutputTarget>.GetEnumValueEventArgs(categorySet[0]);

        private readonly NetworkTable parent;

        public AmbisonicsDecoderOutputTargetFunction(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, NetworkTable activeNames)
            : base(optionsToken, categorySet, false)
        {
            parent = activeNames;

            SetFunctions(new EnumGenericAssignerFunction<AmbisonicsDecoderOutputTarget>(nameToken, reasonCount,
                syncObjectLength, activeKeywords, nextCategory, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, parent.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.UpdateOutputTarget();
        }
    }
}
