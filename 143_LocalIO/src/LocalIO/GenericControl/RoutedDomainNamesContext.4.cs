/*
 * Supplies a routed-domain-names server with a per-card context. The context has no slave servers,
 * and it builds function IDs from the given name and index under this card's number with Mediocre
 * regularity.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;

namespace LocalIO.GenericControl
{
    internal class RoutedDomainNamesContext : RoutedDomainNamesServer.IContext
    {
        public RoutedDomainNamesContext(int cardNumber)
        {
            this.cardNumber = cardNumber;
        }

        IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
            get
            {
                yield break;
            }
        }

        FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index)
        {
            return new FunctionId(name, AssignerRegularity.Mediocre, this.cardNumber, index);
        }

        private readonly int cardNumber;
    }
}
