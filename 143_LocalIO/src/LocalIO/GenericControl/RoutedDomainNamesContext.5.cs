/*
 * Context for a routed domain names server with no slaves. It builds each function id from the
 * given name and index, with project regularity and this card's number.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;

namespace LocalIO.GenericControl
{
    internal class RoutedDomainNamesContext : RoutedDomainNamesServer.IContext
    {
        private readonly int cardNumber;
        public RoutedDomainNamesContext(int cardNumber)
        {
            this.cardNumber = cardNumber;
        }
        IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
            get 
            {
                // An empty sequence: this context never supplies slave servers.
                yield break;
            }
        }
        FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index)
        {
            return new FunctionId(name, AssignerRegularity.Project, cardNumber, index);
        }
    }
}
