/*
 * Opens every hosted network client service at server start. The container builds this part by
 * passing in the NetManagerProvider and all exported service descriptors, and the constructor
 * calls BuildAndOpenManagedService on each descriptor in enumeration order.
 */
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ServiceHostBootstrapper : IDisposable, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private ServiceHostBootstrapper(NetManagerProvider netManagerProvider, [ImportMany] IEnumerable<IDescribesService> serviceDescriptors)
        {
            this.TraceConstruction();
            foreach (var service in serviceDescriptors)
            {
                service.BuildAndOpenManagedService();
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
