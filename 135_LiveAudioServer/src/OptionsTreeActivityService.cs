/*
 * Supplies a single shared local host identity. It is built once in the importing constructor from
 * the imported host name, a fixed device id and the "Live Console" classification. A grouping id
 * named "Local" with index 1 is created alongside it.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesLocalHost))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class OptionsTreeActivityService : IProvidesLocalHost
    {
        /// <summary>
        /// Marked non-compliant. Because the field is static, every local host built here shares
        /// this same classification instance.
        /// </summary>
        public static Classification categoryHeader = new Classification("Live Console", isCompliant: false);
        /// <summary>
        /// Every instance reports this same constant device id.
        /// </summary>
        private const string LocalDeviceId = "12345";
        private readonly Host localHost;
        private readonly GroupingID hostGroupingId;

        /// <summary>
        /// The constructor is private, so instances come only from composition, which calls it
        /// through the ImportingConstructor attribute.
        /// </summary>
        [ImportingConstructor]
        private OptionsTreeActivityService(IProvidesLocalHostName localHostNameProvider)
        {
            localHost = new Host(localHostNameProvider.LocalHostName, new DeviceID(LocalDeviceId), LiveAudioServer.OptionsTreeActivityService.categoryHeader);
            hostGroupingId = new GroupingID("Local", new Index(1));
        }

        public Host LocalHost
        {
            get { return localHost; }
        }

        public GroupingID HostGroupingId
        {
            get { return hostGroupingId; }
        }
    }
}
