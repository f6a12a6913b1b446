/*
 * Source translator for console-local addresses, advertising the single device type "Local". On
 * export, OrderToolbar claims an address on the local host, describing it with an empty id and
 * name. Its error stays null, so ExportSource never posts a status message for it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class StubInfoMethodTree : BookmarkTypeMethodTree
    {
        private const string DeviceType = "Local";
        private readonly SubHostID[] stageboxSubHosts =
        {
            SubHostID.DigitalStageboxInterface1, SubHostID.DigitalStageboxInterface2
        };

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("ConsoleChannelSourceTranslator");

        #region Public Methods

        public string[] DisconnectBitmap
        {
            get
            {
                return new[]
                {
                    DeviceType
                };
            }
        }

        public MemoryOptionsMethodTree OrderToolbar(Address address, out string error)
        {
            error = null;
            // A stagebox sub-host address still counts as local when the redirector's original
            // domain for it is the address itself.
            if (address.HostID.Equals(NetManager.Instance.LocalId) &&
                (!stageboxSubHosts.Contains((SubHostID) address.SubHost) ||
                 NetManager.Instance.Domains.Redirector.GetOriginalDomain(address).Address.Equals(
                    address)))
            {
                return new MemoryOptionsMethodTree(string.Empty, string.Empty, DeviceType);
            }

            return null;
        }

        public Address? CopyConnection(MemoryOptionsMethodTree source, out string error)
        {
            error = null;
            // Types other than "Local" are only traced, with no error text, so import stays silent
            // on the status bar for them.
            if (!DisconnectBitmap.Contains(source.Type))
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "Device Type not supported (Type: \"{0}\")", source.Type);
                return null;
            }
            return null;
        }
        #endregion
    }
}
