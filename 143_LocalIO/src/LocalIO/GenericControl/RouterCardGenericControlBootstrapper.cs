/*
 * A composition-exported bootstrap component that sets up generic control for every router card
 * host of the internal I/O driver, one host at a time. For each host it first creates the assigner
 * functions and control helpers. These are built from the host's first hosted I/O card and its
 * router card. Then it builds a routed domain names server for the host's DSP sources and
 * destinations. The created objects are discarded at once and keep working only through the
 * subscriptions and registrations their constructors make.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.LocalIO;
using PRIRORA.RouterCard;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LocalIO.GenericControl
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class RouterCardGenericControlBootstrapper : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private RouterCardGenericControlBootstrapper(InternalIODriver internalIODriver, RoutedDomainNamesServer.Factory domainNamesServerFactory)
        {
            using (IEnumerator<RouterCardHost> enumerator = internalIODriver.RouterCardHosts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    RouterCardHost routerCardHost = enumerator.Current;
                    RouterCardGenericControlBootstrapper.CreateFunctions(routerCardHost);
                    RouterCardGenericControlBootstrapper.CreateRoutedDomainNamesServer(routerCardHost, domainNamesServerFactory);
                }
            }
        }

        private static void CreateFunctions(RouterCardHost executableRouterCardHost)
        {
            Card041 routerCard = executableRouterCardHost.RouterCard;
            CardDriver cardDriver;
            try
            {
                // If the card hosts no I/O card, this throws and the exception is rethrown out of
                // the constructor. Hosts after this one are then not set up.
                cardDriver = routerCard.HostedIOCards[0];
            }
            catch (Exception)
            {
                throw;
            }
            // The card number is the user data of every function made for this host, so all their
            // ids share it.
            int userData = executableRouterCardHost.CardNumber;
            _ = new IsFittedAssignerFunction(userData, cardDriver);
            _ = new FirmwareVersionAssignerFunction(userData, cardDriver);
            _ = new AdcControlSlots(cardDriver, userData);
            _ = new RouterCardIOSettingsAssignerFunction(userData, routerCard);
            _ = new ChangeRouterCardIoSettingsAssignerFunction(userData, routerCard);
            _ = new RouterCardDacGainFunction(routerCard, userData);
            _ = new AttentionLedsClearing(routerCard, userData);
        }

        private static void CreateRoutedDomainNamesServer(RouterCardHost executableRouterCardHost, RoutedDomainNamesServer.Factory domainNamesServerFactory)
        {
            RoutedDomainNamesContext context = new RoutedDomainNamesContext(executableRouterCardHost.CardNumber);
            // The keys are copied to arrays once, so the named points and the registrations below
            // see the same order.
            IDspSource[] sources = executableRouterCardHost.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray<IDspSource>();
            IDspDest[] dests = executableRouterCardHost.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray<IDspDest>();
            // Point numbers are 1-based. The source at array index 2 is named as point 3.
            IEnumerable<NamedRoutePoint> sourcePoints = sources.Select((Func<IDspSource, int, NamedRoutePoint>)((source, index) => NamedRoutePoint.BuildFromRoutable(source, index + 1)));
            IEnumerable<NamedRoutePoint> destPoints = dests.Select((Func<IDspDest, int, NamedRoutePoint>)((dest, index) => NamedRoutePoint.BuildFromRoutable(dest, index + 1)));
            RoutedDomainNamesServer routedDomainNamesServer = domainNamesServerFactory.Build(context, sourcePoints, destPoints, null);
            // The counter starts at 1 so each registration number matches its named point. The
            // first source is registered as 1, the second as 2.
            int num = 1;
            foreach (IDspSource current in sources)
            {
                routedDomainNamesServer.RegisterRoutingSource(current, num++);
            }
            // Destinations restart at 1, separately from sources.
            num = 1;
            foreach (IDspDest current2 in dests)
            {
                routedDomainNamesServer.RegisterRoutingDest(current2, num++);
            }
        }
    }
}
