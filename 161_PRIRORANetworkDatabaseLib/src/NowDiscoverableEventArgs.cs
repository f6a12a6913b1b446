using System;

namespace PRIRORA.NetworkDatabaseLib {
    /// <summary>
    /// Event to allow us to know when discoverable.
    /// </summary>
    public class NowDiscoverableEventArgs : EventArgs {
        /// <summary>
        /// ctor.
        /// </summary>
        /// <param name="localInformationEndpoint"></param>
        public NowDiscoverableEventArgs(string localInformationEndpoint) {
            // Set once here; the setter is private so handlers cannot change it.
            LocalInformationEndpoint = localInformationEndpoint;
        }

        /// <summary>
        /// Gets the network address for the local IInformation endpoint.
        /// </summary>
        public string LocalInformationEndpoint { get; private set; }
    }
}
