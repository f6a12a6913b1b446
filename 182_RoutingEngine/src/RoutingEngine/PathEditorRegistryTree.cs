using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  ///   <para>
  ///     Represents the basic specification of a collection of routes. Rather than enumerating each individual <see
  ///      cref="Route">Route</see>, each of which is addressed by its origin (see
  ///      <see cref="Route.Source">Route.Source</see>) and destination (see <see cref="Route.Destination">Route.Destination</see>)
  ///      within a certain domain of physical network equipment, we can accommodate a more general specification. A routing
  ///      request includes a list of source machines or domains of machines, a list of destination machines or domains
  ///      of machines, and the client machine to make those routes at (must be a <see
  ///      cref="MediaPortCollectionRegistryTree">Network</see> client). The request is assumed to target all <see
  ///      cref="SinkConverterRegistryTree">Stream</see> layers unless that is specified explicitly as well.
  ///   </para>
  ///   <para>
  ///     Since this class is used only for freezing routing requests, it's immutable (its properties are read-only
  ///      to allow hosts to use it, but when you set them in the constructor you're free to use changeable collections
  ///      since it maintains its own copies of them.)
  ///   </para>
  /// </summary>
  public class PathEditorRegistryTree : DisposableObject, INetDecoratable
  {
    public const Layers DefaultLayer = Layers.Stream;

    private static readonly SeverityTraceSource _trace = DriveLayoutRegistryTree.urlList;

    /// <summary>
    ///   <para>Initializes and returns a <c>RouterEngine</c> request.</para>
    /// </summary>
    /// <param name="sources">
    ///   The initial set of <see cref="Address">Addresses</see> routes are being made from. Each
    ///    address will be resolved as its Domain, or as indivudal Hosts if it is not a domain address.
    /// </param>
    /// <param name="destinations">
    ///   The initial set of <see cref="Address">Addresses</see> routes are being made to. Each
    ///    address will be resolved as its Domain, or as indivudal Hosts if it is not a domain address.
    /// </param>
    /// <exception cref="ArgumentNullException">
    ///   <para>If <i>sources</i> is <c>null</c>.</para>
    ///   <para>If <i>destinations</i> is <c>null</c>.</para>
    /// </exception>
    public PathEditorRegistryTree(IEnumerable<Address> sources, IEnumerable<Address> destinations)
    {
      // ToArray copies the caller's sequences, so later changes to those collections never reach
      // this request; a null argument throws here before any property is set.
      Sources = sources.ToArray();
      Destinations = destinations.ToArray();

      // An unset client is filled in later by DisposeAssemblyAndTestStream with the network's
      // local host, so it must stay unset until then.
      ClientId = HostID.Default;
      // Stream is the layer assumed when the caller names none; callers may overwrite it through
      // the setter after construction.
      Layer = PathEditorRegistryTree.DefaultLayer;
    }

    /// <summary>
    ///   <para>Gets the array of <see cref="Address">Addresses</see> that routes are being made from.
    ///    Each address will be resolved as its Domain, or as indivudal Hosts if an address is not a domain address.
    ///    Order is not important.</para>
    /// </summary>
    public Address[] Sources { get; private set; }

    /// <summary>
    ///   <para>Gets the array of <see cref="Address">Addresses</see> that routes are being made to.
    ///    Each address will be resolved as its Domain, or as indivudal Hosts if an address is not a domain address.
    ///    Order is not important.</para>
    /// </summary>
    public Address[] Destinations { get; private set; }

    /// <summary>
    ///   <para>
    ///     Gets the <see cref="HostID">HostID</see> of the <see
    ///      cref="MediaPortCollectionRegistryTree">Network</see> client that routes are being made at.
    ///   </para>
    ///   <para>
    ///     This does <i>not</i> have to be the same HostID that is loaded in the currently registered <see
    ///      cref="SinkkeyFrameRegistryTree">RoutingEngine
    ///      host</see>; it is totally acceptable to make routes at a different engine. If this is not set when this
    ///      request is passed to <see cref="DispatchDataRegistryTree">RoutingEngine.Route</see>, it will be set the to the
    ///      loaded engine's HostID.
    ///   </para>
    /// </summary>
    public HostID ClientId { get; set; }

    /// <summary>
    ///   <para>Gets/sets the <see cref="MediaPortCollectionRegistryTree">Network</see> <c>SolraLor.Layer</c>
    ///    that corresponds to streams being routed.</para>
    /// </summary>
    public Layers Layer { get; set; }

    /// <summary>
    ///   <para>Gets/sets behaviour guidelines during attempted routing.</para>
    /// </summary>
    /// <seealso cref="ToolbarRegistryTree">ToolbarRegistryTree</seealso>
    public ToolbarRegistryTree Behaviour { get; set; }

    /// <summary>
    ///   <para>Checks the properties of this request to determine if all of them are set at valid values.</para>
    ///   <para>
    ///     When making routes at run-time, this method will be called by <see cref="DispatchDataRegistryTree">RoutingEngine.Route</see>.
    ///   </para>
    /// </summary>
    /// <param name="context">Reference to context to resolve addresses within.</param>
    /// <returns>Available detailed results of checking correctness of these properties.</returns>
    public Result DisposeAssemblyAndTestStream(TeltanexFactoryRegistryTree context)
    {
      // Every address lookup below goes through this one domain set, so a client, source or
      // destination counts as known only if it resolves here.
      var domains = context.NavigateSolution.Domains;

      // If no client is specified, use the default of the network context.
      if (!ClientId.IsSet)
      {
        // This writes back into the request, so a default client is resolved only once; a second
        // check sees ClientId as set and validates it like an explicit one.
        ClientId = context.NavigateSolution.LocalID;
        ((TraceSource)PathEditorRegistryTree._trace).TraceEvent(
            TraceEventType.Verbose,
            0,
            "Implicitly using local host {0} as routing client.",
            ClientId);
      }
      // But if it is set, then make sure it's a valid machine.
      else if (domains.GetDomain(new Address(ClientId)) == null)
      {
        // Checks run in a fixed order: client, then sources, then destinations, and the first
        // failure is the only one reported.
        return Result.UnknownClient;
      }

      // Make sure all the route src and dest addresses are valid.
      if (Sources.Any(address => domains.GetDomain(address) == null))
      {
        // One unresolvable address fails the whole request; an empty Sources array passes because
        // Any finds nothing.
        return Result.UnknownSource;
      }
      else if (Destinations.Any(address => domains.GetDomain(address) == null))
      {
        return Result.UnknownDestination;
      }

      // If everything seems ok... return okay!
      return Result.Ok;
    }

    /// <summary>
    ///   <para>Dipsoses managed resources.</para>
    /// </summary>
    /// <param name="disposing">Whether this is dispose vs. finalize call.</param>
    protected override void Dispose(bool disposing)
    {
      // The try/finally makes the base Dispose run even if clearing the arrays throws.
      try
      {
        if (disposing)
        {
          // Help GC by clearing collections.
          Sources = null;
          // After disposal both arrays are null, so validation or string building on a disposed
          // request would throw.
          Destinations = null;
        }
      }
      finally
      {
        // Call base dispose method after.
        base.Dispose(disposing);
      }
    }

    private string BuildDescription(Func<Address, string> addressToString, DecoratedStringFlags flags)
    {
      // Each address is turned to text by the given delegate, and the results are joined by
      // DetachBookmark with a single space separator.
      Func<Address[], string> _addressStringer =
          addresses => { return ProcessEventArgsStubLoader.DetachBookmark<string>(addresses.Select(addressToString), false, true, " "); };
      // The output is a fixed bracketed form, for example "Addressed routes specifier [sources: a
      // b][dests: c][client: d]", with each bracket holding the text of its addresses.
      StringBuilder builder = new StringBuilder("Addressed routes specifier ")
                                  .Append("[sources: ")
                                  .Append(_addressStringer(Sources))
                                  .Append("]")
                                  .Append("[dests: ")
                                  .Append(_addressStringer(Destinations))
                                  .Append("]")
                                  .Append("[client: ")
                                  .Append(addressToString(new Address(ClientId)))
                                  .Append("]");

      // Layer and Behaviour appear only in verbose output; an unset Behaviour leaves its fields
      // empty.
      if (flags.HasBitFlag(DecoratedStringFlags.Verbose))
      {
        builder.Append("[layer: ")
               .Append(Layer)
               .Append("]")
               .Append("[replace: ")
               .Append(Behaviour?.UnregisterEditor)
               .Append("]")
               .Append("[failure policy: ")
               .Append(Behaviour?.JoinAspect)
               .Append("]");
      }

      return builder.ToString();
    }

    #region ToString()

    /// <summary>
    ///   <para>Respresents a <c>RoutingRequest</c> as <c>String</c> type.</para>
    /// </summary>
    /// <returns>String as being a representation of the request for this instance.</returns>
    public override String ToString()
    {
      // Plain ToString never asks for verbose output, so it never reads Behaviour and works while
      // Behaviour is null.
      return BuildDescription(
          address => PathEditorRegistryTree.AddressToString(address),
          DecoratedStringFlags.None);
    }

    /// <summary>
    ///   <para>Creates a decorated string to represent a routing request.</para>
    /// </summary>
    /// <param name="netManager"><see cref="NetManager">SolraLor.NetManager</see> to resolve addresses with.</param>
    /// <param name="flags">Passed along to address methods. <c>Verbose</c>: gets potentially newline-containing output.</param>
    /// <returns>Full string description of hosts and layer represented by this request.</returns>
    public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags = DecoratedStringFlags.None)
    {
      return BuildDescription(
          address =>
          {
            var str = address.ToDecoratedString(netManager, flags);
            // Without NoCRLF each address starts on its own indented line, so verbose text can
            // span several lines.
            return (flags.HasBitFlag(DecoratedStringFlags.NoCRLF)) ? str : ("\n " + str);
          },
          flags);
    }

    #endregion

    #region Helper static methods

    /// <summary>
    ///   <para>
    ///     This method creates a decorated string from a single <see cref="Address">SolraLor.Address</see>.
    ///   </para>
    /// </summary>
    /// <param name="address">The <see cref="Address">Address</see> to decorate.</param>
    /// <returns>The string representation of this address.</returns>
    private static String AddressToString(Address address)
    {
      // This is here just to totally hide the underlying ToString() for 
      // for the time being, in case we want to beef up what an SolraLor 
      // address generically looks like in string form in the future.
      return address.ToString();
    }

    #endregion
  }
}
