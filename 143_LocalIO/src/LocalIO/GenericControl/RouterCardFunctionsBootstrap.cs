/*
 * MEF-exported bootstrap that, for each router card host of the internal I/O driver, creates that
 * card's assigner functions and control objects and a routed domain names server for its DSP
 * sources and destinations. The created objects are not stored here.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.IOCard;
using PRIRORA.LocalIO;
using PRIRORA.UtilsLib.Composition;

namespace LocalIO.GenericControl
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class RouterCardFunctionsBootstrap : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private RouterCardFunctionsBootstrap(InternalIODriver driver, RoutedDomainNamesServer.Factory factory)
        {
            foreach (var c in driver.RouterCardHosts)
            {
                CreateFunctions(c);
                CreateRoutedDomainNamesServer(c, factory);
            }
        }
        private static void CreateFunctions(RouterCardHost host)
        {
            var rc = host.RouterCard;
            CardDriver card;
            try
            {
                // Indexing throws if the host has no hosted I/O card; the catch only rethrows, so
                // the exception leaves the importing constructor.
                card = rc.HostedIOCards[0];
            }
            catch (Exception)
            {
                throw;
            }

            var cardNumber = host.CardNumber;

            new IsFittedAssignerFunction(cardNumber, card);
            new FirmwareAssignerFunction(cardNumber, card);

            new AdcControlSlots(card, cardNumber);

            new RouterCardIOSettingsAssignerFunction(cardNumber, rc);
            new ChangeRouterCardIoSettingsAssignerFunction(cardNumber, rc);
            new RouterCardDacGainFunction(rc, cardNumber);
            new AttentionLedsControl(rc, cardNumber);
        }
        private static void CreateRoutedDomainNamesServer(RouterCardHost host, RoutedDomainNamesServer.Factory factory)
        {
            var context = new RoutedDomainNamesContext(host.CardNumber);
            // ToArray fixes the key order once, so point numbers and registration numbers below
            // refer to the same items.
            var sources = host.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray();
            var dests = host.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray();
            // Route points are numbered from 1: the source at array position 0 becomes point 1,
            // position 1 becomes point 2.
            var sourcePoints = sources.Select((source, index) => NamedRoutePoint.BuildFromRoutable(source, index + 1));
            var destPoints = dests.Select((dest, index) => NamedRoutePoint.BuildFromRoutable(dest, index + 1));
            var server = factory.Build(context, sourcePoints, destPoints, null);

            // Registration numbers also start at 1 and follow the array order, matching the point
            // numbers built above.
            int number = 1;
            foreach (var source in sources)
            {
                server.RegisterRoutingSource(source, number++);
            }
            // Destination numbering restarts at 1, independent of the source count.
            number = 1;
            foreach (var dest in dests)
            {
                server.RegisterRoutingDest(dest, number++);
            }
        }
    }
}
