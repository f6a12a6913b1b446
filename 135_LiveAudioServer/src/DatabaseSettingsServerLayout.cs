/*
 * Builds the local host identity once, in a shared MEF export. The constructor combines the
 * injected host name, a fixed device ID and the static classification into a Host, and it creates
 * a grouping ID named "Local" with index 1. Both values are fixed after construction and exposed
 * read-only.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;

namespace LiveAudioServer
{
    [ Export( typeof ( IProvidesLocalHost ) )]
    [ PartCreationPolicy( CreationPolicy.Shared )]
    sealed class DatabaseSettingsServerLayout : IProvidesLocalHost
    {
        // Fixed device ID string for the local host.
        private const string LocalDeviceId = "12345";

        private readonly Host localHost;
        private readonly GroupingID hostGroupingId;



        /// <summary>
        /// Identifies the type of localhost.
        /// </summary>
        public static Classification syncObjectCache = new Classification( "Live Console", false );

        [ ImportingConstructor ]
        private DatabaseSettingsServerLayout( IProvidesLocalHostName localHostNameProvider )
        {
            localHost = new Host( localHostNameProvider.LocalHostName, new DeviceID( LocalDeviceId ), syncObjectCache );
            // The ushort cast selects the Index constructor that takes a ushort value.
            hostGroupingId = new GroupingID( "Local", new Index((ushort)1) );
        }

        public Host LocalHost
        {
            get
            {
                return localHost;
            }
        }

        public GroupingID HostGroupingId
        {
            get
            {
                return hostGroupingId;
            }
        }
    }
}
