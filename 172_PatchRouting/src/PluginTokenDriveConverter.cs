/*
 * Handles local sources, which carry no device identity. DisposeStream marks an address as local
 * when it is on this host and either is not on one of the two listed subhosts or is its own
 * original domain in the redirector. The record has an empty Id and Name and the "Local" type.
 * BatchBuildEmulator returns null on every path.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.ConsoleIO;
using PRIRORA.Severity;

namespace PatchRouting
{
    internal class PluginTokenDriveConverter : PackageDesignerDriveConverter
    {
        private const string Local = "Local";

        private readonly SubHostID[] _subHosts = { SubHostID.Dante, SubHostID.Blacklight };

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("ConsoleChannelSourceTranslator");

        public string[] QuoteActivity
        {
            get { return new[] { Local }; }
        }

        public BookmarkDictionaryDriveConverter DisposeStream(Address address, out string err)
        {
            err = null;
            // Addresses on other hosts, and redirected addresses on the two listed subhosts, yield
            // null.
            if (address.HostID.Equals(NetManager.Instance.LocalId) &&
                (!_subHosts.Contains((SubHostID)address.SubHost) ||
                NetManager.Instance.Domains.Redirector.GetOriginalDomain(address).Address.Equals(address)))
                return new BookmarkDictionaryDriveConverter(string.Empty, string.Empty, Local);

            return null;
        }

        public Address? BatchBuildEmulator(BookmarkDictionaryDriveConverter source, out string err)
        {
            err = null;
            if (!QuoteActivity.Contains(source.Type))
            {
                Logger.TraceEvent(TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", source.Type);
                return null;
            }

            // A "Local" record also returns null with no error; such records carry an empty Id and
            // Name, which the importer already rejects as incomplete before asking the
            // translators.
            return null;
        }
    }
}
