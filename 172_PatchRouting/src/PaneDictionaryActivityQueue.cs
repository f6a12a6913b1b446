/*
 * Recognises sources on the local host and reports them with the single type "Local": DeleteStub
 * maps an address to such a source, and ClosePartition checks a source's type against
 * ChangeVector.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PatchRouting
{
    /// <summary>
    /// Queue which translates a Source Definition that describes a physical source on the console.
    /// </summary>
    class PaneDictionaryActivityQueue : AssemblyActivityQueue
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleChannelSourceTranslator");
        private readonly SubHostID[] redirectableSubHosts =
        {
            SubHostID.ConsolePbBottom,
            SubHostID.ConsolePbTop
        };

        private const string LocalType = "Local";

        public string[] ChangeVector
        {
            get
            {
                // Built anew on each read; lists the type names ClosePartition accepts.
                return new string[]
                {
                    LocalType
                };
            }
        }

        public MenuItemDictionaryActivityQueue DeleteStub(Address address, out string statusMessage)
        {
            statusMessage = null;

            if (address.HostID.Equals(NetManager.Instance.LocalId))
            {
                // Addresses on the two console Pb sub-hosts qualify only when the redirector
                // returns the same address as the original domain. Every other local sub-host
                // qualifies directly.
                if (!redirectableSubHosts.Contains((SubHostID)address.SubHost) ||
                    NetManager.Instance.Domains.Redirector.GetOriginalDomain(address).Address.Equals(address))
                {
                    return new MenuItemDictionaryActivityQueue(string.Empty, string.Empty, LocalType);
                }
            }
            return null;
        }

        public Address? ClosePartition(MenuItemDictionaryActivityQueue source, out string statusMessage)
        {
            statusMessage = null;
            // Unsupported types are traced at information level and yield no address and no status
            // message.
            if (!ChangeVector.Contains(source.Type))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", source.Type);
                return null;
            }

            return null;
        }
    }
}
