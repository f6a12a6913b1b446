/*
 * Serves as the source translator for type "Local", matching channels on this network host.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.ConsoleIO;

namespace PatchRouting
{
    class PaneCollectionOutlineAttribute : PluginConverterOutlineAttribute
    {
        const string DeviceType = "Local";

        readonly SubHostID[] consoleSubHosts = { SubHostID.CONSOLE1, SubHostID.CONSOLE2 };

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("ConsoleChannelSourceTranslator");

        public PaneCollectionOutlineAttribute()
        {
        }

        public string[] OpenCondition => new[] { DeviceType };

        public PartitionInfoOutlineAttribute ResolveOutline(Address address, out string problem)
        {
            problem = null;

            // Matches only addresses on the local host. A CONSOLE1 or CONSOLE2 address must also
            // be its own original domain according to the redirector. A match yields a descriptor
            // with empty Id and Name.
            if (address.HostID.Equals(NetManager.Instance.LocalId) &&
                (!(consoleSubHosts.Contains((SubHostID) address.SubHost)) ||
                (NetManager.Instance.Domains.Redirector.GetOriginalDomain(address).Address.Equals(address))))
                return new PartitionInfoOutlineAttribute(string.Empty, string.Empty, DeviceType);

            return null;
        }

        public Address? BuildMethod(PartitionInfoOutlineAttribute source, out string problem)
        {
            problem = null;
            
            // Types other than "Local" are traced and rejected without a problem text.
            if (!OpenCondition.Contains(source.Type))
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Device Type not supported (Type: \"{0}\")",
                    source.Type);
                return null;
            }

            return null;
        }
    }
}
