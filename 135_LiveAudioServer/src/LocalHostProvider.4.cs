/*
 * At construction, builds the single local Host from the injected host name, a fixed device id and
 * the static classification, together with the fixed grouping id "Local" at index 1.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesLocalHost))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LocalHostProvider : IProvidesLocalHost
    {
        #region Constructors

        [ImportingConstructor]
        private LocalHostProvider(IProvidesLocalHostName host)
        {
            // Classification is a public static field that can be reassigned. A value assigned
            // after this constructor runs does not change the Host already created here.
            LocalHost = new Host(host.LocalHostName, new DeviceID(DeviceId), Classification);
            HostGroupingId = new GroupingID("Local", new Index(1));
        }

        #endregion

        /// <summary>
        /// The ID of the system.
        /// </summary>
        private const string DeviceId = "12345";

        public static Classification Classification = new Classification("Live Console", false);

        public Host LocalHost { get; }

        public GroupingID HostGroupingId { get; }
    }
}
