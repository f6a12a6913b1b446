/*
 * Is exported through MEF as a server bootstrap component, and all its work happens in the
 * importing constructor. For each router card host of the internal IO driver, it first creates
 * that card's control functions. It then registers the card's DSP sources and destinations, with
 * 1-based names, on a new routed-domain-names server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.IOCard;
using PRIRORA.LocalIO;
using PRIRORA.RouterCard;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib.Composition;

namespace LocalIO.GenericControl
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class RouterCardBootstrapComponent : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private RouterCardBootstrapComponent(InternalIODriver internalIODriver, RoutedDomainNamesServer.Factory routedDomainNamesServerFactory)
        {
            foreach (RouterCardHost routerCardHost in internalIODriver.RouterCardHosts)
            {
                RouterCardBootstrapComponent.CreateFunctions(routerCardHost);
                RouterCardBootstrapComponent.RegisterRoutedDomainNames(routerCardHost, routedDomainNamesServerFactory);
            }
        }

        private static void CreateFunctions(RouterCardHost routerCardHost)
        {
            Card041 routerCard = routerCardHost.RouterCard;
            CardDriver cardDriver;
            try
            {
                // Only the first hosted IO card is used. If this lookup throws, the exception is
                // rethrown unchanged, which stops the constructor before any later hosts are
                // processed.
                cardDriver = routerCard.HostedIOCards[0];
            }
            catch (Exception)
            {
                throw;
            }
            int cardNumber = routerCardHost.CardNumber;
            // The new objects are not stored here; each does its work through the subscriptions,
            // registrations and sends made in its own constructor.
            new IsFittedFunction(cardNumber, cardDriver);
            new FirmwareVersionFunction(cardNumber, cardDriver);
            new AdcControlSlots(cardDriver, cardNumber);
            new RouterCardIOSettingsAssignerFunction(cardNumber, routerCard);
            new ChangeRouterCardIoSettingsAssignerFunction(cardNumber, routerCard);
            new RouterCardDacGainFunction(routerCard, cardNumber);
            new ClearAttentionLedsControl(routerCard, cardNumber);
        }

        private static void RegisterRoutedDomainNames(RouterCardHost routerCardHost, RoutedDomainNamesServer.Factory routedDomainNamesServerFactory)
        {
            RoutedDomainNamesContext context = new RoutedDomainNamesContext(routerCardHost.CardNumber);
            // Keys are copied into arrays once, so the naming pass and the registration loops
            // below walk the same order.
            IDspSource[] src = routerCardHost.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray<IDspSource>();
            IDspDest[] dest = routerCardHost.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray<IDspDest>();
            // Route points are numbered from 1 in array order, so the third source becomes point
            // 3. The loops below number sources and destinations the same way, which keeps each
            // name lined up with its registration.
            IEnumerable<NamedRoutePoint> namedSrc = src.Select((IDspSource x, int index) => NamedRoutePoint.BuildFromRoutable((IRoutable)x, index + 1));
            IEnumerable<NamedRoutePoint> namedDest = dest.Select((IDspDest x, int index) => NamedRoutePoint.BuildFromRoutable((IRoutable)x, index + 1));
            RoutedDomainNamesServer service = routedDomainNamesServerFactory.Build(context, namedSrc, namedDest, null);
            int num = 1;
            foreach (IDspSource dspSource in src)
            {
                service.RegisterRoutingSource(dspSource, num++);
            }
            num = 1;
            foreach (IDspDest dspDest in dest)
            {
                service.RegisterRoutingDest(dspDest, num++);
            }
        }
    }
}
