/*
 * A MEF-exported bootstrap component that opens managed services while it is being constructed.
 * MEF passes the shared NetManagerBootstrapper and every IDescribesService export. Because the
 * bootstrapper is a constructor import, MEF creates it before any service is opened.
 */
namespace PRIRORA.SolraLor.NetworkClientServices {
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.RemotingFramework;
    using PRIRORA.UtilsLib.Platform.Composition;
    using System;

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ManagedServiceBootstrapper : IDisposable, IServerBootstrapComponent {
        [ImportingConstructor]
        ManagedServiceBootstrapper(NetManagerBootstrapper netManagerBootstrapper, [ImportMany]IEnumerable<IDescribesService> services) {
            this.TraceConstruction();

            // Services are built and opened one after another in MEF's enumeration order, and an
            // exception from one stops the rest.
            foreach (var item in services) {
                item.BuildAndOpenManagedService();
            }
        }

        public void TraceConstruction() {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }

        public void Dispose() {
            this.Dispose(true);
        }

        void Dispose(bool disposing) {
        }
    }
}
