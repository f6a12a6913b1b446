/*
 * Builds the local Host once for the shared part and exposes it read-only, together with a
 * grouping id named Local at index 1. The host is made from the name given by the imported
 * IProvidesLocalHostName, a fixed device id and the Live Console classification.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;

namespace LiveAudioServer
{
    [Export (typeof (IProvidesLocalHost))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class LocalHostProvider : IProvidesLocalHost
    {
        /// <summary>
        /// Every LocalHostProvider instance gives its host this same device id.
        /// </summary>
        private const string LocalDeviceId = "12345";
        /// <summary>
        /// Static, so every host this class builds shares one classification object.
        /// </summary>
        public static Classification LiveConsoleClassification = new Classification ("Live Console", false);
        private readonly Host localHost;
        private readonly GroupingID hostGroupingId;

        [ImportingConstructor]
        private LocalHostProvider (IProvidesLocalHostName localHostNameProvider)
        {
            // The host name is read once here, so LocalHost keeps the name the provider returned
            // at composition time.
            this.localHost = new Host (localHostNameProvider.LocalHostName, new DeviceID (LocalDeviceId), LiveConsoleClassification);
            hostGroupingId = new GroupingID ("Local", new Index (1));
        }

        /// <summary>
        ///     Gets the local host object.
        /// </summary>
        public Host LocalHost
        {
            get
            {
                return localHost;
            }
        }

        /// <summary>
        ///     Gets the local host's grouping id.
        /// </summary>
        public GroupingID HostGroupingId
        {
            get
            {
                return hostGroupingId;
            }
        }
    }
}
