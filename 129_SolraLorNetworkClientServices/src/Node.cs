using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    ///     Starts the described remoting services.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class Node : EphemeralObject, IServerBootstrapComponent
    {
        #region Construction

        /// <summary>
        /// LocalNode is imported only so it is composed first and its static Instance is set before
        /// any service can handle a call.
        /// </summary>
        [ImportingConstructor]
        private Node(LocalNode localNode, 
            [ImportMany] IEnumerable<IDescribesService> servicesToStart)
        {
            /* Create and open remoting service instances. */
            foreach (var service in servicesToStart)
            {
                // Each descriptor is opened in the constructor, so services start as soon as the
                // composition container creates this part; an exception from one stops the rest
                // from opening.
                service.BuildAndOpenManagedService();
            }
        }

        #endregion
    }
}
