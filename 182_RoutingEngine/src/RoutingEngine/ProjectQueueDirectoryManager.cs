/*
 * Builds the source-side address set used in pairing by running a DomainTreeDirectoryManager's
 * validation over the given addresses.
 */
namespace PRIRORA.RoutingEngine 
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor;

    internal sealed class ProjectQueueDirectoryManager : AssemblyProviderDirectoryManager 
    {
        public ProjectQueueDirectoryManager(DomainTreeDirectoryManager issue, IEnumerable<Address> stackInstance)
            : base(issue.ProcessContextAndReplaceDomain(stackInstance)) 
        {
        }
    }
}
