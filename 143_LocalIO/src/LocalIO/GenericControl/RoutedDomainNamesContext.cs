/*
 * Supplies the routed domain names server with a context for one card: no slave servers, and
 * function ids built from the caller's name and index with the per-internal-I/O regularity and
 * this card's number.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;

namespace LocalIO.GenericControl
{
    class RoutedDomainNamesContext : RoutedDomainNamesServer.IContext
    {
        IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
            get { yield break; }
        }

		private readonly int cardNumber;
        
        public RoutedDomainNamesContext(int cardNumber)
        {
			this.cardNumber = cardNumber;
        }

        FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index)
        {
			return new FunctionId(name, AssignerRegularity.PerInternalIO, this.cardNumber, index);
        }
    }
}
