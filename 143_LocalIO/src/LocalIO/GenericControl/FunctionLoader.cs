/*
 * Bootstraps local I/O control for every router card host that the internal I/O driver reports.
 * The exported component is created through its importing constructor. For each host, that
 * constructor first builds the card's assigner and control functions and then a routing server
 * whose sources and destinations are numbered from 1 in key order.
 */
namespace LocalIO.GenericControl
{
    using PRIRORA.ConsoleRouting;
    using System.Linq;

    /// <summary>
    /// Loads local I/O assigner functions.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.UtilsLib.Composition.IServerBootstrapComponent))]
    internal class FunctionLoader : PRIRORA.UtilsLib.Composition.IServerBootstrapComponent
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        [System.ComponentModel.Composition.ImportingConstructor]
        private FunctionLoader(PRIRORA.LocalIO.InternalIODriver driver,
                                    PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.Factory serverFactory)
        {
            // Hosts are processed in driver order; an exception in either call ends the loop and
            // leaves later hosts without functions.
            foreach (PRIRORA.LocalIO.RouterCardHost host in driver.RouterCardHosts)
            {
                BuildCardFunctions(host);
                BuildRoutingServer(host, serverFactory);
            }
        }

        private static void BuildCardFunctions(PRIRORA.LocalIO.RouterCardHost host)
        {
            PRIRORA.RouterCard.Card041 routerCard = host.RouterCard;
            PRIRORA.IOCard.CardDriver ioCard;

            try
            {
                // Only the first hosted I/O card is used, and an empty list throws here.
                ioCard = routerCard.HostedIOCards[0];
            }
            catch (System.Exception)
            {
                // Debug.WriteLine writes only in debug builds, and the exception is then rethrown,
                // so it propagates out of the constructor.
                System.Diagnostics.Debug.WriteLine(
                    "Card041 does not have an IO card fitted. Ignoring.");
                throw;
            }

            int cardNumber = host.CardNumber;
            // None of these objects is kept in a variable; the fitted, firmware and ADC helpers
            // take the I/O card driver, and the rest take the router card.
            new GenericControl.IsFittedAssignerFunction(cardNumber, ioCard);
            new GenericControl.FirmwareAssignerFunction(cardNumber, ioCard);
            new GenericControl.AdcControlSlots(ioCard, cardNumber);

            new GenericControl.RouterCardIOSettingsAssignerFunction(cardNumber, routerCard);
            new GenericControl.ChangeRouterCardIoSettingsAssignerFunction(cardNumber, routerCard);

            new GenericControl.DacGainFunction(routerCard, cardNumber);
            new GenericControl.ClearAttentionLedsFunction(routerCard, cardNumber);
        }

        private static void BuildRoutingServer(PRIRORA.LocalIO.RouterCardHost host, PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.Factory serverFactory)
        {
            var context = new RoutingContext(host.CardNumber);

            // The keys are copied into arrays once, so the names built below and the registrations
            // that follow use the same order.
            var sourceDspIds = host.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray();
            var destDspIds = host.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray();

            // Each number is index + 1: with three source keys A, B and C, the names get 1, 2 and
            // 3.
            var sources = sourceDspIds.Select((source, index) => NamedRoutePoint.BuildFromRoutable(source, index + 1));
            var dests = destDspIds.Select((dest, index) => NamedRoutePoint.BuildFromRoutable(dest, index + 1));

            var node = serverFactory.Build(
                context,
                sources,
                dests,
                null);

            // Counting restarts at 1 for each list and repeats the numbering given to the named
            // points, so key A is registered as source 1, matching its name.
            int number = 1;
            foreach (var sourceId in sourceDspIds)
            {
                node.RegisterRoutingSource(sourceId, number++);
            }
            number = 1;
            foreach (var destId in destDspIds)
            {
                node.RegisterRoutingDest(destId, number++);
            }
        }
    }
}
