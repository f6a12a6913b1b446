/*
 * Supplies a routed-domain-names server with the context of one card: it has no slave servers, and
 * it builds function ids under the Gpio regularity from this card's number together with the given
 * name and index.
 */
using System.Collections.Generic;
using RemoteClientSupport = PRIRORA.ConsoleRouting.RemoteClientSupport;
using RoutedDomainNamesServer = PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer;

namespace LocalIO.GenericControl
{
    internal class RoutedDomainNamesContext : RoutedDomainNamesServer.IContext
    {
        private readonly int cardNumber;

        public RoutedDomainNamesContext(int cardNumber)
        {
            this.cardNumber = cardNumber;
        }

        IEnumerable<RemoteClientSupport.RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
            // yield break makes Slaves an empty sequence, not null.
            get { yield break; }
        }

        PRIRORA.NetworkTypes.FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index)
        {
            return new PRIRORA.NetworkTypes.FunctionId(name, PRIRORA.NetworkTypes.AssignerRegularity.Gpio, cardNumber, index);
        }
    }
}
