using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function selecting the binaural shelf frequency.
    /// </summary>
    internal class ContextSettings : EnumGenericFunction<AmbisonicsRegularArrayShelfFreq>
    {
        /// <summary>
        /// Initial value.
        /// </summary>
        public static readonly EnumValueEventArgs<AmbisonicsRegularArrayShelfFreq> currentCancel = new EnumValueEventArgs<AmbisonicsRegularArrayShelfFreq>(AmbisonicsRegularArrayShelfFreq.Off);
        /// <summary>
        /// URI string for value.
        /// </summary>
        internal static readonly string[] urlList = { "Freq", "Shelf Freq", "Binaural Shelf Freq" };

        /// <summary>
        /// The owner.
        /// </summary>
        private readonly DialogEditor owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextSettings"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="parent">The parent.</param>
        public ContextSettings(string functionId, AssignerRegularity regularity, int group, int userData, DialogEditor parent)
            : base(currentCancel, null, false)
        {
            // The owner is needed so that every change of the shelf frequency can be forwarded to
            // the dialog editor.
            this.owner = parent;
            // The shelf frequency is stored in snapshots and follows master/slave linking. It
            // starts at Off.
            this.SetFunctions(
                new EnumGenericAssignerFunction<AmbisonicsRegularArrayShelfFreq>(functionId, regularity, group, userData, urlList, this, DisplayAs.ShelfFilterType),
                new SnapshotStorageGenericStorage(this, parent.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Every change of the shelf frequency is reported to the owner, which does the actual
            // update.
            this.owner.InsertResource();
        }
    }
}
