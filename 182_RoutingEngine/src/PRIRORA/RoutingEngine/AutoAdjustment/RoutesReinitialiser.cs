/*
 * Recomputes routes when sources or destinations come and go in a routable registry, through an
 * imported refresher. A batch of newly registered items triggers a full OrderMenu call. A single
 * item being deregistered triggers ReduceAddin for that item's address only. The refresher arrives
 * through composition on the Import property, which the event handlers read.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.AutoAdjustment
{
  public abstract class RoutesReinitialiser<TSource, TDest>
    where TSource : class, IRoutable
    where TDest : class, IRoutable
  {
    /// <summary>
    /// Backing field for RoutesRefresher; it is written only by composition through the property
    /// setter.
    /// </summary>
    private global::PRIRORA.RoutingEngine.ImageInvokerMethodTree routesRefresher;

    /// <summary>
    /// Subscribes to the four registration events and never unsubscribes, so the registry keeps
    /// this object reachable; a null registry fails the assertion.
    /// </summary>
    protected RoutesReinitialiser(RoutableIORegistry<TSource, TDest> registry)
    {
      PriroraAssert.Assert(registry != null);
      registry.Sources.ItemsRegistered += OnSourcesRegistered;
      registry.Sources.DeregisteringItem += OnSourceDeregistering;
      registry.Dests.ItemsRegistered += OnDestsRegistered;
      registry.Dests.DeregisteringItem += OnDestDeregistering;
    }

    [Import]
    private global::PRIRORA.RoutingEngine.ImageInvokerMethodTree RoutesRefresher
    {
      get => routesRefresher;
      set => routesRefresher = value;
    }

    /// <summary>
    /// A configuration change gets the same full OrderMenu refresh as a registration, whatever
    /// address is given.
    /// </summary>
    protected void HandleChangeOfRoutingResourceConfigurationAtAddress(Address address)
    {
      RoutesRefresher.OrderMenu();
    }

    private void OnSourcesRegistered(object sender,
      RegistrationEventArgs<AddressedRoutables<TSource>> e)
    {
      RoutesRefresher.OrderMenu();
    }

    private void OnDestsRegistered(object sender,
      RegistrationEventArgs<AddressedRoutables<TDest>> e)
    {
      RoutesRefresher.OrderMenu();
    }

    private void OnSourceDeregistering(object sender,
      RegistrationEventArgs<AddressedRoutable<TSource>> e)
    {
      RefreshRoutesAt(e.Item.Address);
    }

    private void OnDestDeregistering(object sender,
      RegistrationEventArgs<AddressedRoutable<TDest>> e)
    {
      RefreshRoutesAt(e.Item.Address);
    }

    private void RefreshRoutesAt(Address address)
    {
      // Host-ID addresses and addresses whose host is offline are left alone, so only an online,
      // non-host address reaches ReduceAddin.
      if (address.IsHostID || !address.IsHostOnline())
        return;
      RoutesRefresher.ReduceAddin(address);
    }
  }
}
