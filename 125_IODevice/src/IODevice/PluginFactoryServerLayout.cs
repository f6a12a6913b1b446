using System;

using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice {

    /// <summary>
    /// Provides data for redundancy entry related events
    /// </summary>
    public class PluginFactoryServerLayout : EventArgs {
        #region Fields
        /// <summary>
        /// Set only through the constructor; null is stored as given.
        /// </summary>
        private Redundancy redundancy;
        #endregion Fields

        /// <summary>
        /// Initializes <see cref="PluginFactoryServerLayout"/> class with the specified redundancy entry
        /// </summary>
        /// <param name="redundancy">The specified redundancy entry</param>
        public PluginFactoryServerLayout(Redundancy redundancy) => Redundancy = redundancy;

        /// <summary>
        /// Gets the redundancy entry
        /// </summary>
        public Redundancy Redundancy {
            get => redundancy;
            private set => redundancy = value;
        }
    }
}
