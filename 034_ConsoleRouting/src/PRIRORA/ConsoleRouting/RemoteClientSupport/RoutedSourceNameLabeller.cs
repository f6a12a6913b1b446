/*
 * Tracks the display name of the source routed to one DSP dest and raises RoutedSourceNameChanged
 * when that name changes. The constructor registers the dest with a DspDestRouteNamesRefresher,
 * which calls ProcessDspDestRoutes with the dest's routes. The first route's source address is
 * turned into a physical domain name, and the event fires only when that name differs from the
 * last one. GetRoutedSourceName returns the stored name, which stays empty until a routed source
 * with a name is seen.
 */
using System;
using System.Threading;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    /// <inheritdoc />
    /// <summary>
    /// Provides the name of the routed source and notification of any changes.
    /// </summary>
    public class RoutedSourceNameLabeller : DspDestRouteNamesRefresher.IHandler
    {
        private EventHandler routedSourceNameChanged;

        /// <summary>
        /// Handlers are added and removed with a compare-and-swap loop: the combined delegate is
        /// written only if the field still holds the delegate it was built from, otherwise the loop
        /// retries with the newer value, so concurrent add and remove calls do not lose handlers.
        /// </summary>
        public event EventHandler RoutedSourceNameChanged
        {
            add
            {
                EventHandler current = routedSourceNameChanged;
                EventHandler original;
                do
                {
                    original = current;
                    EventHandler combined =
                        (EventHandler) Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref routedSourceNameChanged,
                        combined, original);
                } while (current != original);
            }
            remove
            {
                EventHandler current = routedSourceNameChanged;
                EventHandler original;
                do
                {
                    original = current;
                    EventHandler combined =
                        (EventHandler) Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref routedSourceNameChanged,
                        combined, original);
                } while (current != original);
            }
        }

        /// <summary>
        /// FullyMasked marks "no route"; GetRoutedDomainName maps it to an empty name.
        /// </summary>
        private static readonly Address NoRouteAddress = Address.FullyMasked;

        /// <summary>
        /// Starts empty, so a first notification with no route, or with a source that yields no
        /// name, raises no event.
        /// </summary>
        private string lastRoutedSourceDomainName = string.Empty;

        public RoutedSourceNameLabeller(IDspDest dspDest)
        {
            PriroraAssert.Assert(dspDest != null, "dspDest is null.");
            // The refresher instance is not stored; this labeller receives routes only through its
            // IHandler callback.
            new DspDestRouteNamesRefresher(this).RegisterRoutingDest(dspDest);
        }

        private void OnRoutedSourceNameChanged()
        {
            // The null-conditional call reads the field once, so a handler removed between the
            // check and the call does not cause a null invocation.
            routedSourceNameChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only the first route counts; any further routes are ignored, and an empty array yields
        /// the no-route address.
        /// </summary>
        private static Address GetRoutedAddress(Route[] routes)
        {
            PriroraAssert.Assert(routes != null, "routes is null");

            if (routes.Length == 0)
            {
                return RoutedSourceNameLabeller.NoRouteAddress;
            }

            return routes[0].Source.Address;
        }

        private static string GetRoutedDomainName(Address address)
        {
            string routedDomainName = string.Empty;
            if (!address.Equals(RoutedSourceNameLabeller.NoRouteAddress))
            {
                DomainDisplayName domainDisplayName =
                    DomainDisplayNameGenerator.BuildPhysicalDomainName
                    (address, false);

                // A null result from the generator leaves the name empty, just as the no-route
                // address does.
                if (domainDisplayName != null)
                {
                    routedDomainName = domainDisplayName.DisplayDomainName();
                }
            }

            // Just a belt and braces check to make sure method never returns null.
            // The method above is supposed to return an empty string.
            PriroraAssert.Assert(routedDomainName != null, "routedDomainName is null");
            return routedDomainName;
        }

        /// <summary>
        /// Get the name of the routed source.
        /// </summary>
        /// <returns>The source or an empty string if nothing is routed.</returns>
        public string GetRoutedSourceName()
        {
            PriroraAssert.Assert(lastRoutedSourceDomainName != null,
                "m_lastRoutedSourceDomainName is null.");

            return lastRoutedSourceDomainName;
        }

        private void UpdateRoutedSource(Address address)
        {
            string routedSourceDomainName = RoutedSourceNameLabeller.GetRoutedDomainName(address);

            // The comparison is ordinal; an unchanged name raises no event, so repeated route
            // refreshes for the same source stay silent.
            if (string.Equals(routedSourceDomainName, lastRoutedSourceDomainName))
            {
                return;
            }

            lastRoutedSourceDomainName = routedSourceDomainName;

            OnRoutedSourceNameChanged();
        }

        /// <summary>
        /// Respond to changes reported by the notification class.
        /// </summary>
        /// <param name="e">The routes in the routing tree.</param>
        void DspDestRouteNamesRefresher.IHandler.ProcessDspDestRoutes
            (RoutesEventArgs<IDspDest> e)
        {
            Address routedAddress =
                RoutedSourceNameLabeller.GetRoutedAddress(e.Routes);
            UpdateRoutedSource(routedAddress);
        }
    }
}
