/*
 * Supplies the context for one local card's routed domain names server: it has no slave servers,
 * and it builds function IDs in the local regularity from the card number, the given name and the
 * given ID.
 */
#region using

using System.Collections.Generic;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;

#endregion

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Provides an IContext
    /// </summary>
    internal class RoutedDomainNamesServerContext : RoutedDomainNamesServer.IContext
    {
        private readonly int miniCardNumber;

        public RoutedDomainNamesServerContext(int miniCardNumber)
        {
            this.miniCardNumber = miniCardNumber;
        }

        #region IContext implementation

        IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
            // yield break gives an empty sequence rather than null.
            get { yield break; }
        }

        FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int id)
        {
            return new FunctionId(name, AssignerRegularity.Local, miniCardNumber, id);
        }

        #endregion
    }
}
