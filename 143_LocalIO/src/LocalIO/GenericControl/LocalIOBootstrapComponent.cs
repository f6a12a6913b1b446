/*
 * MEF exports this bootstrap component, and its importing constructor receives the internal IO
 * driver and a factory for routed-domain-name servers. For each router card host it first creates
 * the card's generic control functions and then registers the host's DSP sources and destinations
 * with a new routed-domain-names server built for that card. The function objects are created only
 * for what their constructors do and are not kept here.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.IOCard;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Bootstrap component that creates the generic control functions for each router card host and registers its routing sources and destinations.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class LocalIOBootstrapComponent : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private LocalIOBootstrapComponent(InternalIODriver internalIODriver, RoutedDomainNamesServer.Factory factory)
        {
            foreach (RouterCardHost host in internalIODriver.RouterCardHosts)
            {
                CreateFunctions(host);
                RegisterRoutingPoints(host, factory);
            }
        }

        private static void CreateFunctions(RouterCardHost host)
        {
            Card041 card = host.RouterCard;
            CardDriver driver;
            try
            {
                // Only the first hosted IO card is used. If the collection is empty, the indexing
                // throws, the catch rethrows it unchanged, and the constructor fails, so later
                // hosts get no functions or routing points.
                driver = card.HostedIOCards[0];
            }
            catch (System.Exception)
            {
                throw;
            }
            int number = host.CardNumber;
            new InternalIOIsFittedFunction(number, driver);
            new InternalIOFirmwareFunction(number, driver);
            new AdcParametersControlSlots(driver, number);
            new RouterCardIOSettingsAssignerFunction(number, card);
            new ChangeRouterCardIoSettingsAssignerFunction(number, card);
            new RouterCardDacGainFunction(card, number);
            new AttentionLedsComponent(card, number);
        }

        private static void RegisterRoutingPoints(RouterCardHost host, RoutedDomainNamesServer.Factory factory)
        {
            RoutedDomainNamesContext context = new RoutedDomainNamesContext(host.CardNumber);
            // The keys are copied to arrays once so that one order serves both the route point
            // positions and the registration indices.
            IDspSource[] sources = host.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray();
            IDspDest[] dests = host.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray();
            // Positions are 1-based; for example, the third source has position 2 and becomes
            // route point 3.
            var inputRoutePoints = sources.Select((source, position) => NamedRoutePoint.BuildFromRoutable((IRoutable)source, position + 1));
            var outputRoutePoints = dests.Select((dest, position) => NamedRoutePoint.BuildFromRoutable((IRoutable)dest, position + 1));
            RoutedDomainNamesServer server = factory.Build(context, inputRoutePoints, outputRoutePoints, null);

            // Registration numbering also starts at 1 and follows the same array order, so the
            // third source is registered with index 3, matching its route point.
            int index = 1;
            foreach (IDspSource input in sources)
            {
                server.RegisterRoutingSource(input, index++);
            }
            // The counter is reset, so destinations are numbered from 1 on their own, separate
            // from the sources.
            index = 1;
            foreach (IDspDest output in dests)
            {
                server.RegisterRoutingDest(output, index++);
            }
        }
    }
}
