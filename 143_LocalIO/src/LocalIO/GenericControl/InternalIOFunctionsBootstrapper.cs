#region using

using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.IOCard;
using PRIRORA.LocalIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib.Composition;

#endregion

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Add extra functions to all of the cards found on the system
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class InternalIOFunctionsBootstrapper : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private InternalIOFunctionsBootstrapper(InternalIODriver internalIODriver,
            RoutedDomainNamesServer.Factory routedDomainNamesServerFactory)
        {
            // Every router card host gets its functions first, then its routing.
            foreach (var routerCardHost in internalIODriver.RouterCardHosts)
            {
                AddExtraFunctions(routerCardHost);
                BuildRouting(routerCardHost,
                    routedDomainNamesServerFactory);
            }
        }

        /// <summary>
        /// Add in extra functions that are useful
        /// </summary>
        /// <param name="routerCardHost">The RouterCard host object to add extra functions to</param>
        private static void AddExtraFunctions(RouterCardHost routerCardHost)
        {
            var routerCard = routerCardHost.RouterCard;

            // Go down to the hosted IO card to get the hardware information
            CardDriver cardDriver;
            try
            {
                // Only the first hosted IO card is used; an empty list throws and stops the
                // bootstrap for all remaining hosts.
                cardDriver = routerCard.HostedIOCards[0];
            }
            catch (Exception)
            {
                throw;
            }

            var cn = routerCardHost.CardNumber;

            // The functions are not kept; they stay alive through the event handlers and
            // registrations made in their constructors.
            new IsFittedFunction(cn, cardDriver);
            new FirmwareVersionFunction(cn, cardDriver);
            new AdcParametersControlSlots(cardDriver, cn);
            new RouterCardIOSettingsAssignerFunction(cn, routerCard);
            new ChangeRouterCardIoSettingsAssignerFunction(cn, routerCard);
            new RouterCardDacGainFunction(routerCard, cn);
            new AttentionLedsClearAll(routerCard, cn);
        }

        /// <summary>
        /// Build the internal routing
        /// </summary>
        /// <param name="routerCardHost">The RouterCard host object that has the routing to build</param>
        /// <param name="routedDomainNamesServerFactory">The routed domain names server factory (from the component system)</param>
        private static void BuildRouting(RouterCardHost routerCardHost,
            RoutedDomainNamesServer.Factory routedDomainNamesServerFactory)
        {
            var context = new RoutedDomainNamesServerContext(routerCardHost.CardNumber);

            // Inputs and outputs are copied to arrays once so the route point numbers and the
            // registration numbers below come from the same order.
            var inputs = routerCardHost.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys
                .ToArray();
            var outputs = routerCardHost.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys
                .ToArray();
            // Route points are numbered from 1: the third input source gets number 3.
            var inputPoints = inputs.Select(
                (dspSource, i) => NamedRoutePoint.BuildFromRoutable((IRoutable)dspSource, i + 1));
            // Each key is cast to IRoutable; a key that is not routable throws here.
            var outputPoints =
                outputs.Select(
                    (dspDest, i) => NamedRoutePoint.BuildFromRoutable((IRoutable)dspDest, i + 1));

            var is1 = routedDomainNamesServerFactory.Build(context, inputPoints, outputPoints, null);

            // Numbering restarts at 1 for sources and again for destinations, matching the i + 1
            // used for the route points.
            int ix = 1;
            foreach (var input in inputs)
            {
                is1.RegisterRoutingSource(input, ix++);
            }

            ix = 1;
            foreach (var output in outputs)
            {
                is1.RegisterRoutingDest(output, ix++);
            }
        }
    }
}
