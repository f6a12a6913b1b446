/*
 * Turns a tag filter into an array of slots and wraps slots in three-level view-model trees.
 * ChangeProcess works inside the DomainsCache component: ReplaceBuilder fetches matching logical
 * addresses from the net query service, and PublishSelection resolves each address to its cached
 * domain as a Slot. LoadMenu builds one LogicalDeviceViewModel per slot, with IO and component
 * view models beneath it.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels
{
  internal static class EmulatorResolverEditorSerializer
  {
    public static Slot[] ChangeProcess(this Imports parentUri, FilterArguments cancelAvailable,
      IoStyle containerDisposed = default(IoStyle))
    {
      PriroraAssert.Assert(parentUri != null);
      PriroraAssert.Assert(cancelAvailable != null);

      // The local function below captures all three arguments, so the address query runs inside
      // the callback handed to UseComponent, not before it.
      return parentUri.UseComponent<DomainsCache, Slot[]>(UncheckStream);

      Slot[] UncheckStream(DomainsCache d) =>
        PublishSelection(d, parentUri.ReplaceBuilder(cancelAvailable, containerDisposed));
    }

    private static IEnumerable<Address> ReplaceBuilder(this Imports parentUri, FilterArguments cancelAvailable,
      IoStyle containerDisposed)
    {
      PriroraAssert.Assert(parentUri != null);
      PriroraAssert.Assert(cancelAvailable != null);

      // Tags are reduced to their values, and a null Tags list is passed on as a null array rather
      // than an empty one; the second argument is true only when Matching equals false.
      IEnumerable<Address> addresses = parentUri.AccessService(
        (INetQueryService s) => s.GetLogicals(
          cancelAvailable.Tags?.Select(t => t.Value).ToArray(),
          cancelAvailable.Matching == false, containerDisposed));

      // A null service result becomes an empty sequence, so PublishSelection's assertion holds and
      // ChangeProcess returns an empty array.
      return addresses ?? Enumerable.Empty<Address>();
    }

    private static Slot[] PublishSelection(this DomainsCache parentUri, IEnumerable<Address> cancelAvailable)
    {
      PriroraAssert.Assert(parentUri != null);
      PriroraAssert.Assert(cancelAvailable != null);

      // ToArray forces every cache lookup now; a resolved domain that is not a Slot makes Cast
      // throw InvalidCastException.
      return cancelAvailable.Select(a => parentUri.GetDomain(a)).Cast<Slot>().ToArray();
    }

    /// <summary>
    /// Loads the <c>Slot</c> objects and encapsulates them in instances of
    /// the <c>LogicalDeviceViewModel</c> class.
    /// </summary>
    /// <param name="parentUri">
    /// Enumeration of <c>Slot</c> objects to be encapsulated.
    /// </param>
    /// <returns>
    /// Enumeration of instances of the <c>LogicalDeviceViewModel</c>
    /// class enclosing the provided slots.
    /// </returns>
    public static IEnumerable<LogicalDeviceViewModel> UncheckStream(IEnumerable<Slot> parentUri)
    {
      PriroraAssert.Assert(parentUri != null);

      // Deferred projection: view models are built during enumeration, and each new enumeration
      // builds fresh instances.
      return parentUri.Select(LoadMenu);
    }

    /// <summary>
    /// Loads the <c>Slot</c> object and encapsulates it in a
    /// <c>LogicalDeviceViewModel</c> instance.
    /// </summary>
    /// <param name="parentUri">
    /// Slot to be encapsulated.
    /// </param>
    /// <returns>Instance of the <c>LogicalDeviceViewModel</c> encapsulating
    /// the input slot.</returns>
    public static LogicalDeviceViewModel LoadMenu(Slot parentUri)
    {
      PriroraAssert.Assert(parentUri != null);

      return new LogicalDeviceViewModel(parentUri, GenerateAssembly(parentUri));
    }

    private static IEnumerable<LogicalDeviceIoViewModel> GenerateAssembly(Slot parentUri)
    {
      PriroraAssert.Assert(parentUri != null);

      // Every slot subdomain must be an Io or Cast throws on enumeration; each gets a null ushort
      // argument, and its subdomains become component view models through DisconnectPage.
      return parentUri.SubDomains.Cast<Io>().Select(
          i => new IoManagementDomainViewModel(i, default(ushort?)))
        .Select(
          vm => new LogicalDeviceIoViewModel(vm, DisconnectPage(vm)));
    }

    private static IEnumerable<LogicalDeviceComponentViewModel> DisconnectPage(DomainViewModel parentUri)
    {
      PriroraAssert.Assert(parentUri != null);

      return parentUri.SubDomains.Select(ViewServer);
    }

    private static LogicalDeviceComponentViewModel ViewServer(Domain parentUri)
    {
      PriroraAssert.Assert(parentUri != null,
        "logicalComponent != null");

      return new LogicalDeviceComponentViewModel(parentUri);
    }

    public static Domain ConnectDatabase(this Imports parentUri, Domain cancelAvailable)
    {
      PriroraAssert.Assert(parentUri != null);
      PriroraAssert.Assert(cancelAvailable != null);

      var address = cancelAvailable.Aliasing;

      // A domain without an alias returns null without touching the cache; otherwise its alias
      // address is looked up in DomainsCache.
      return address == Domain.NoAlias ? null : parentUri.UseComponent<DomainsCache, Domain>(ReplaceBuilder);

      Domain ReplaceBuilder(DomainsCache d) => d.GetDomain(address);
    }
  }
}
