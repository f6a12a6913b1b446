/*
 * Exported through MEF as a server bootstrap component, it receives the internal I/O driver and,
 * for every router card host the driver lists, creates that card's control functions and a server
 * for its routed domain names. The function objects are not stored here; each is constructed for
 * the work its constructor does. Route points are numbered from 1 in the order the host's
 * connector DSP I/O range yields its sources and destinations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.RouterCard;
using PRIRORA.DspIO;
using PRIRORA.ConsoleRouting;
using PRIRORA.LocalIO;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.UtilsLib;
using PRIRORA.IOCard;
using PRIRORA.RoutingEngine.IO;

namespace LocalIO.GenericControl
{
    [Export(typeof(IServerBootstrapComponent))]
    class InternalIOBootstrapComponent : ServerBootstrapComponent
    {
        [ImportingConstructor]
        InternalIOBootstrapComponent(InternalIODriver internalIODriver)
        {
            foreach (var hookSource in internalIODriver.RouterCardHosts)
            {
				CreateFunctions(hookSource);
				CreateRoutedDomainNamesServer(hookSource);
            }
        }

        private static void CreateFunctions(RouterCardHost routerCardHost)
        {
            PriroraAssert.Assert(routerCardHost != null, "routerCardHost is null");

            Card041 routerCard = routerCardHost.RouterCard;

            CardDriver cardDriver;

            try
            {
                // Only the first hosted I/O card is used; if reading it throws, an assertion is
                // raised and the exception is rethrown out of the constructor, so this host and
                // any later ones get nothing further.
                cardDriver = routerCard.HostedIOCards[0];
            }
            catch (Exception)
            {
                PriroraAssert.Assert(false, "Internal I/O router card has no I/O card");
                throw;
            }

			int cardNumber = routerCardHost.CardNumber;

            new IsFittedFunction(cardNumber, cardDriver);
            new FirmwareVersionAssignerFunction(cardNumber, cardDriver);
            new AdcParametersControlSlots(cardDriver, cardNumber);
            new RouterCardIOSettingsAssignerFunction(cardNumber, routerCard);
            new ChangeRouterCardIoSettingsAssignerFunction(cardNumber, routerCard);
            new RouterCardDacGainFunction(routerCard, cardNumber);
            new ClearAttentionLedsControl(routerCard, cardNumber);
        }

        private static void CreateRoutedDomainNamesServer(RouterCardHost routerCardHost)
        {
            PriroraAssert.Assert(routerCardHost != null, "routerCardHost is null");

			RoutedDomainNamesContext context = new RoutedDomainNamesContext(routerCardHost.CardNumber);

			// Keys are copied to arrays once so the named route points and the registrations below
			// see the same order.
			IDspSource[] sources = routerCardHost.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray();
			IDspDest[] dests = routerCardHost.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray();

			// index + 1 makes the numbering 1-based to match num below, so the third source is
			// point 3 in both places.
			IEnumerable<NamedRoutePoint> inputComponentDomainsByDspSource = sources.Select((source, index) => NamedRoutePoint.BuildFromRoutable(source, index + 1));
			IEnumerable<NamedRoutePoint> outputComponentDomainsByDspDest = dests.Select((dest, index) => NamedRoutePoint.BuildFromRoutable(dest, index + 1));

			RoutedDomainNamesServer routedDomainNamesServer =
				new RoutedDomainNamesServer(context, inputComponentDomainsByDspSource, outputComponentDomainsByDspDest, null);

			int num = 1;
			foreach (var source in sources)
			{
				routedDomainNamesServer.RegisterRoutingSource(source, num++);
			}

			num = 1;
			foreach (var dest in dests)
			{
				routedDomainNamesServer.RegisterRoutingDest(dest, num++);
			}
        }
    }
}
