/*
 * Gives the routed domain names server a context tied to one card number. It has no slaves, and
 * each function id it builds is absolute, carries that card number, and takes the caller's name
 * and index.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;

namespace LocalIO.GenericControl
{
    internal class DirectoryAttributeMethodTree
        : RoutedDomainNamesServer.IContext
    {
        private readonly int messageAndchildWrapper;

        public DirectoryAttributeMethodTree(int outputCollection)
        {
            messageAndchildWrapper = outputCollection;
        }

        IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
            get
            {
                // Yielding nothing makes the slave sequence empty rather than null.
                yield break;
            }
        }
        FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string outputCollection, int childWrapper)
        {
            return new FunctionId(outputCollection, AssignerRegularity.Absolute, messageAndchildWrapper, childWrapper);
        }
    }
}
