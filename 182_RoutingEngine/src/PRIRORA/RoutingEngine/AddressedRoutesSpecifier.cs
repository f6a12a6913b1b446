/*
 * Holds the source and destination addresses, requesting host, layer and behaviour of one routing
 * request, checks them against the domains known to NetManager, and renders them as text. The
 * constructors copy the address sequences into arrays and set the default client and layer.
 * ValidateInContext can change the specifier: it replaces an unset client id with the local host,
 * so descriptions made afterwards show that host. ToString and ToDecoratedString both build their
 * text through Describe and differ only in how each address is turned into a string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Specifies the routes a client requests between source and destination addresses.
	/// </summary>
	public class AddressedRoutesSpecifier : INetDecoratable
	{
		private static readonly SeverityTraceSource Trace = RoutingTraceSource.Trace;

		public const Layers DefaultLayer = Layers.Application;
		private static readonly HostID DefaultClientId = HostID.Default;

        #region Initialization

        /// <summary>
        /// The chained constructor runs first, so these assertions check the single addresses only
        /// after they have been wrapped into one-element arrays.
        /// </summary>
        public AddressedRoutesSpecifier(Address source, Address destination)
		    : this(new[] { source }, new[] { destination } )
	    {
		    PriroraAssert.Assert(!source.IsFullyMasked);
		    PriroraAssert.Assert(!destination.IsFullyMasked);
	    }

		public AddressedRoutesSpecifier(IEnumerable<Address> sources, IEnumerable<Address> destinations)
		{
		    PriroraAssert.Assert(sources != null);
		    PriroraAssert.Assert(destinations != null);

		    // ToArray enumerates each sequence once and snapshots it, so later changes to the
		    // caller's collections do not reach this specifier.
		    Sources = sources.ToArray();
			Destinations = destinations.ToArray();
			ClientId = DefaultClientId;
			Layer = DefaultLayer;
		}

		#endregion

		#region Properties

		/// <summary>
		/// To which domains should the routing specification apply?
		/// </summary>
		public Address[] Sources { get; private set; }

        /// <summary>
        /// To which destination domains should the routing specification apply?
        /// </summary>
        public Address[] Destinations { get; private set; }

        /// <summary>
        /// Which host is requesting this specification?
        /// </summary>
        public HostID ClientId { get; set; }

		public Layers Layer { get; set; }

		/// <summary>
		/// Neither constructor sets Behaviour, so it may be null; Describe tolerates that.
		/// </summary>
		public RoutingBehaviour Behaviour { get; set; }

		#endregion 

		#region Methods

		/// <summary>
		/// Check to see if all data in this specifier make sense.
		/// </summary>
		public Result ValidateInContext()
		{
			// Checks run in a fixed order (client, then sources, then destinations) and stop at
			// the first failure, so a request with both an unknown client and an unknown source
			// reports UnknownClient.
			var domains = NetManager.Instance.Domains;

			// client must exist
			if (!ClientId.IsSet)
			{
				// Side effect: an unset client is filled in permanently on this instance rather
				// than only for this check.
				ClientId = NetManager.Instance.LocalId;
				Trace.TraceEvent(TraceEventType.Verbose, 0,
					"Implicitly using local host {0} as routing client.", ClientId);
			}
			else if (domains.GetDomain(new Address(ClientId)) == null)
			{
				return Result.UnknownClient;
			}

			// sources must exists
			foreach (var source in Sources)
			{
				// An empty Sources array passes this loop without any check.
				if (domains.GetDomain(source) == null)
				{
					Trace.TraceEvent(TraceEventType.Information, 0, $"Could not find a domain with address {source}");
					return Result.UnknownSource;
				}
			}

			// destinations must exists
			foreach (var destination in Destinations)
			{
				if (domains.GetDomain(destination) == null)
				{
					Trace.TraceEvent(TraceEventType.Information, 0, $"Could not find a domain with address {destination}");
					return Result.UnknownDestination;
				}
			}

			return Result.Ok;
		}

		private string Describe(Func<Address, string> nameFromAddress, DecoratedStringFlags flags)
		{
		    PriroraAssert.Assert(nameFromAddress != null);

            // Applies the caller's address formatter to every address and joins the results, so
            // plain and decorated output share one layout.
            Func<Address[], string> joinNames = addresses => addresses.Select(nameFromAddress).AsString();

		    var builder =
		        new StringBuilder("Addressed routes specifier ")
                    .Append($"[sources: {joinNames(Sources)}]")
		            .Append($"[dests: {joinNames(Destinations)}]")
		            .Append($"[client: {nameFromAddress(new Address(ClientId))}]");

		    // Layer and behaviour details are shown only with extended logging; an unset behaviour
		    // leaves its fields empty.
		    if (flags.HasBitFlag(DecoratedStringFlags.ExtendedLogging))
		    {
		        builder
                    .Append($"[layer: {Layer}]")
		            .Append($"[replace: {Behaviour?.ReplaceMode}]")
                    .Append($"[failure policy: {Behaviour?.FailurePolicy}]");
		    }

			return builder.ToString();
		}

		public override string ToString()
		{
			return Describe(address => address.ToString(), DecoratedStringFlags.None);
		}

		/// <summary>
		/// The NetManager argument is ignored; decoration depends only on the flags.
		/// </summary>
		string INetDecoratable.ToDecoratedString(NetManager netManager, DecoratedStringFlags flags) => ToDecoratedString(flags);

		public string ToDecoratedString(DecoratedStringFlags flags = DecoratedStringFlags.None)
		{
		    return Describe(
				address => (flags.HasBitFlag(DecoratedStringFlags.SingleLine) ? "" : "\n ") + 
                    address.ToDecoratedString(flags),
				flags);
		}

		#endregion
	}
}
