/*
 * Sets up one internal IO card. SearchPartition takes the first IO card hosted by the router card
 * and creates seven function objects for it without keeping any reference to them. It then hands
 * the card's DSP sources and destinations to a routed-names server. The editor must already carry
 * the card number, the connector range and the server factory.
 */
using System.Linq;
using IOCard;
using PRIRORA.ConsoleRouting;

namespace LocalIO
{
    /// <summary>
    /// Factory tha builds the functions and routing of an internal IO card
    /// </summary>
    internal static class PageConverterServerLayout
    {
        /// <summary>
        /// Creates the functions and routing of the internal IO card
        /// </summary>
        /// <param name="editor"></param>
        public static void SearchPartition(CommandSerializerServerLayout editor)
        {
            var routerCard = editor.PrintStub.RouterCard;
            TextFileTokenServerLayout ioCard;
            // The catch only rethrows, so an exception from indexing an empty HostedIOCards
            // reaches the caller unchanged.
            try
            {
                ioCard = routerCard.HostedIOCards[0];
            }
            catch
            {
                throw;
            }

            int cardNumber = editor.CardNumber;
            new DomainSerializerServerLayout(cardNumber, ioCard);
            new ActivatorTypeServerLayout(cardNumber, ioCard);
            new ConditionProviderServerLayout(ioCard, cardNumber);
            new DockingPaneDesignerServerLayout(cardNumber, routerCard);
            new QueueFactoryServerLayout(cardNumber, routerCard);
            new MenuSiteServerLayout(routerCard, cardNumber);
            new ComponentContextServerLayout(routerCard, cardNumber);

            RegisterRouting(editor);
        }

        private static void RegisterRouting(CommandSerializerServerLayout editor)
        {
            var context = new ServerSiteServerLayout(editor.CardNumber);

            var sources = editor.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray();
            var dests = editor.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray();
            // Route points are numbered from 1 by position, so the third source key becomes point
            // 3.
            var sourcePoints = sources.Select((a, i) => NamedRoutePoint.BuildFromRoutable(a, i + 1));
            var destPoints = dests.Select((a, i) => NamedRoutePoint.BuildFromRoutable(a, i + 1));
            var server = editor.RoutedDomainNamesServerFactory.Build(context, sourcePoints, destPoints);

            var num = 1;
            // Both loops walk the same arrays in the same order as the Select calls, so each
            // source or destination is registered under the number its route point got.
            foreach (var source in sources)
            {
                server.RegisterRoutingSource(source, num++);
            }

            num = 1;
            foreach (var dest in dests)
            {
                server.RegisterRoutingDest(dest, num++);
            }
        }

    }
}
