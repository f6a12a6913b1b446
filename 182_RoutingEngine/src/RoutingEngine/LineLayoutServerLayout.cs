/*
 * Describes a routing request made of source addresses, destination addresses, a client host, a
 * layer, a replace flag and a failure policy. AddAction checks the request against the domains of
 * the block's NetManager and fills in the client from the local host when none is set.
 * ConnectProject drops the address arrays before deferring to the base class. OpenStream builds
 * the text used by both ToString and ToDecoratedString, so the two share one layout.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using static PRIRORA.SolraLor.DecoratedStringFlags;

namespace PRIRORA.RoutingEngine
{
    public class LineLayoutServerLayout : StubInfoServerLayout, INetDecoratable
    {
        /// <summary>
        /// The constructor assigns DefaultLayer to Layer; Ts is the trace source shared with
        /// PackageStreamServerLayout.
        /// </summary>
        public const Layers DefaultLayer = Layers.IP; private static readonly SeverityTraceSource Ts = PackageStreamServerLayout.nextPropStore;

        public Address[] Sources { get; private set; }
        public Address[] Destinations { get; private set; }
        public HostID ClientId { get;  set; }
        public Layers Layer { get; set; }
        public bool Replace { get; set; }
        public AssemblyInvokerServerLayout FailurePolicy { get; set; }

        /// <summary>
        /// Both sequences are copied into arrays here, so changes to the caller's collections
        /// afterwards do not alter the request.
        /// </summary>
        public LineLayoutServerLayout(IEnumerable<Address> sources, IEnumerable<Address> destinations)
        {
            Sources = sources.ToArray();
            Destinations = destinations.ToArray();
            ClientId = HostID.Default;
            Layer = DefaultLayer;
        }

        /// <summary>
        /// Checks run in a fixed order (client, then sources, then destinations) and the first
        /// failure is returned. A client filled in from the local host stays set even if a later
        /// check fails. Empty source or destination arrays pass.
        /// </summary>
        public Result AddAction(TemplateListServerLayout tm)
        {
            var ddm = tm.UncheckMethod.Domains;
            // A client taken from the local host is not looked up in the domains; only an
            // explicitly set client is.
            if (!ClientId.IsSet)
            {
                ClientId = tm.UncheckMethod.LocalID;
                Ts.TraceEvent(TraceEventType.Verbose, 0, "Implicitly using local host {0} as routing client.", ClientId);
            }
            else if (ddm.GetDomain(new Address(ClientId)) == null)
            {
                return Result.UnknownClient;
            }

            if (Sources.Any(a => ddm.GetDomain(a) == null))
                return Result.UnknownSource;
            if (Destinations.Any(a => ddm.GetDomain(a) == null))
                return Result.UnknownDestination;

            return Result.Ok;
        }

        protected override void ConnectProject(bool managed)
        {
            // The finally block makes sure the base class runs even if clearing the arrays throws.
            try
            {
                if (managed)
                {
                    Sources = null;
                    Destinations = null;
                }
            }
            finally
            {
                base.ConnectProject(managed);
            }
        }

        private String OpenStream(Func<Address, String> objToString, DecoratedStringFlags flags)
        {
            // Each address array is turned into text per address with objToString and then joined
            // by SearchPartition.
            Func<Address[], String> streamToString = aa => Utils.ToolboxOptionsServerLayout.SearchPartition(aa.Select(objToString), false, true);
            var sb = new System.Text.StringBuilder()
                .Append("Addressed routes specifier ")
                .Append("[sources: " + streamToString(Sources) + "]")
                .Append("[dests: " + streamToString(Destinations) + "]")
                .Append("[client: " + objToString(new Address(ClientId)) + "]");
            // Only MultiLine adds the layer, replace flag and failure policy; without it the text
            // stops at the client.
            if (flags.HasBitFlag(MultiLine))
                sb.Append("[layer: ").Append(Layer).Append("]")
                  .Append("[replace: ").Append(Replace).Append("]")
                  .Append("[failure policy: ").Append(FailurePolicy).Append("]");
            return sb.ToString();
        }

        public override String ToString() => OpenStream(FormatAspect, None);

        public String ToDecoratedString(NetManager netManager, DecoratedStringFlags flags = None)
            => OpenStream(a =>
            {
                var s = a.ToDecoratedString(netManager, flags);
                // Without IncludeProperties each address starts on a new indented line; with it
                // the decorated text is kept inline.
                return flags.HasBitFlag(IncludeProperties) ? s : "\n " + s;
            }, flags);

        private static String FormatAspect(Address a) => a.ToString();
    }
}
