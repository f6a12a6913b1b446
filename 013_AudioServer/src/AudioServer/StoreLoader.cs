using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
    /// <summary>
    /// Event args used when creating or removing Stores
    /// </summary>
    internal class StoreLoader : EventArgs
    {
        /// <summary>
        /// Creates a new Store arg
        /// </summary>
        /// <param name="regularity">The regularity of the store</param>
        /// <param name="autoSection">The rep for destinations</param>
        public StoreLoader(AssignerRegularity regularity, AutoSection autoSection)
        {
            // Both values are fixed at construction, so handlers receive an immutable pair
            // describing the store that was created or removed.
            this.nameToken = regularity;
            this.reasonCount = autoSection;
        }

        private readonly AssignerRegularity nameToken;
        private readonly AutoSection reasonCount;

        /// <summary>
        /// Gets the regularity of the store that caused this event
        /// </summary>
        public AssignerRegularity Regularity => nameToken;

        /// <summary>
        /// Gets the rep of the store that cause this event
        /// </summary>
        public AutoSection AutoSection => reasonCount;
    }
}
