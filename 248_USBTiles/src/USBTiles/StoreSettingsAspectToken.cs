using PRIRORA.NetworkTypes;

namespace USBTiles {
    /// <summary>
    /// Subclass of <see cref="DialogSettingsAspectToken"/> that passes integer display values
    /// on to its widget.
    /// </summary>
    public class StoreSettingsAspectToken : DialogSettingsAspectToken {
        #region Implementation
        /// <summary>
        /// Initializes a new instance of the <see cref="StoreSettingsAspectToken"/> class.
        /// </summary>
        /// <param name="queryID">The widget's name.</param>
        /// <param name="activeFont">Widget usage type.</param>
        /// <param name="sessionCache">Network node number.</param>
        /// <param name="uriHandle">Module type.</param>
        /// <param name="pathCache">The widget.</param>
        public StoreSettingsAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneServiceAspectToken pathCache) : base(queryID, activeFont, sessionCache, uriHandle, null, pathCache) { }
        /// <summary>
        /// Integer widgets need no source preparation, so this override does nothing.
        /// </summary>
        public override void Prepare(PrepareEventArgs e) { }
        public override void Display(ValueEventArgs e) {
            // Other argument types are skipped, and the value is truncated to 16 bits.
            IntValueEventArgs e2 = e as IntValueEventArgs;
            if (e2 == null) return;
            ((PaneServiceAspectToken)messageToken).DeployIcon = (ushort)e2.IntValue;
        }
        #endregion
    }
}
