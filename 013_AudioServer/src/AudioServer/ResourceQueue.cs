using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function selecting the FFT overlay feed point.
    /// </summary>
    internal class ResourceQueue : EnumGenericFunction<FftOverlaySectionFeedPoint>
    {
        /// <summary>
        /// The default feed point.
        /// </summary>
        private const FftOverlaySectionFeedPoint defaultFeedPoint = FftOverlaySectionFeedPoint.Pre;

        /// <summary>
        /// The initial value.
        /// </summary>
        private static readonly EnumValueEventArgs<FftOverlaySectionFeedPoint> initialValue = new EnumValueEventArgs<FftOverlaySectionFeedPoint>(defaultFeedPoint);
        /// <summary>
        /// URI strings for values.
        /// </summary>
        public static readonly Dictionary<FftOverlaySectionFeedPoint, string[]> urlPosition = new Dictionary<FftOverlaySectionFeedPoint, string[]>
        {
            { FftOverlaySectionFeedPoint.Pre, new[] { "Pre", "Pre" } }, 
            { FftOverlaySectionFeedPoint.Post, new[] { "Post", "Post" } }
        };

        /// <summary>
        /// The owner.
        /// </summary>
        private readonly EditorLayout owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceQueue"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="autoSection">The automation section used for snapshot storage.</param>
        public ResourceQueue(string functionId, AssignerRegularity regularity, int group, int userData, EditorLayout parent, AutoSection autoSection)
            : base(initialValue, null, false)
        {
            // Kept so that every change of the feed point can be forwarded to the editor layout
            // from UpdateHardware.
            this.owner = parent;
            // The value is stored in snapshots of the given automation section and follows
            // master/slave linking. Its display uses the shelf filter type with the input legends.
            this.SetFunctions(
                new EnumGenericAssignerFunction<FftOverlaySectionFeedPoint>(functionId, regularity, group, userData, StandardLegends.InLegends, this, DisplayAs.ShelfFilterType),
                new SnapshotStorageGenericStorage(this, autoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Every change of the feed point is reported to the owner, which does the actual
            // hardware work. This function keeps no hardware state of its own.
            this.owner.UncheckAction();
        }
    }
}
