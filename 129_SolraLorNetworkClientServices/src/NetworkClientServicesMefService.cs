/*
 * Bootstrap part that, when MEF builds it, opens the service of every imported IDescribesService
 * descriptor. Importing NetManagerComponent makes MEF create that shared part first, so its
 * Instance is set before any descriptor opens a service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.RemotingFramework;

using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class NetworkClientServicesMefService : IDisposable, IServerBootstrapComponent
    {
        [ImportingConstructor]
        NetworkClientServicesMefService(NetManagerComponent netManagerComponent, [ImportMany] IEnumerable<IDescribesService> serviceDescriptors)
        {
            TraceConstruction();

            foreach (var descriptor in serviceDescriptors)
            {
                // Descriptors are opened in the order the import supplies them, inside the
                // constructor.
                descriptor.BuildAndOpenManagedService();
            }
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
        }
    }
}
