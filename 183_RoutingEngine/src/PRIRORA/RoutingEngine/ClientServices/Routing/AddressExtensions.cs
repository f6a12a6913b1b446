using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine.ClientServices.Routing
{
    /// <summary>
    /// Written from its callers (the manual routing service, which remembers the addresses it
    /// routed to per signal type): the signals of an address.
    /// </summary>
    public static class AddressExtensions
    {
        /// <summary>
        /// The signals the address's domain carries; None when no domain is registered at the
        /// address or its domain carries no signals.
        /// </summary>
        public static Signals SignalOfAddress(this Address address)
        {
            return NetManager.Instance.Domains.GetDomain(address) is ICarriesSignals carrier ? carrier.CarriedSignals : Signals.None;
        }
    }
}
