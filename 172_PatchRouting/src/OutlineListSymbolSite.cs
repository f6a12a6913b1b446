/*
 * Source translator for the "Local" device type. On export it accepts an address only when its
 * host is the local one. It also requires that the subhost is either outside redirectedSubHosts or
 * is its own original domain. An accepted address becomes a source with empty id and name. On
 * import, unsupported types are traced.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#pragma warning disable 1591

namespace PatchRouting
{
    internal class OutlineListSymbolSite : MemorySetSymbolSite
    {
        private const String DeviceType = "Local";
        private readonly SubHostID[] redirectedSubHosts = { SubHostID.Output01, SubHostID.Input01 };

        public String[] ConnectNode => new[] { DeviceType };

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("ConsoleChannelSourceTranslator");

        public PluginSiteSymbolSite ChangeCommand(Address address, out String error)
        {
            error = null;

            if (address.HostID.Equals(NetManager.Instance.LocalId))
            {
                // For Output01 and Input01 the address counts only when the redirector maps it
                // back to itself as the original domain.
                if (!redirectedSubHosts.Contains((SubHostID)address.SubHost) ||
                    NetManager.Instance.Domains.Redirector.GetOriginalDomain(address).Address.Equals(address))
                {
                    return new PluginSiteSymbolSite(String.Empty, String.Empty, DeviceType);
                }
            }

            return null;
        }

        public Address? UncheckAssembly(PluginSiteSymbolSite source, out String error)
        {
            error = null;

            if (!ConnectNode.Contains(source.Type))
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", source.Type);
                return null;
            }

            return null;
        }
    }
}
