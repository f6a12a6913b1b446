/*
 * Loaded through MEF as a server bootstrap component. Building it with the imported environment
 * hands that environment straight to the shared SyncCardAdapterManager to register the I/O.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class PortManager : IServerBootstrapComponent
    {
        private readonly IEnvironment environment;

        [ImportingConstructor]
        private PortManager([Import] IEnvironment environment)
        {
            this.environment = environment;
            // Registration runs inside the constructor, so it happens as soon as the container
            // creates the export, with no further call.
            RegisterIO();
        }

        private void RegisterIO()
        {
            Singleton<SyncCardAdapterManager>.Instance.RegisterAllIO(environment);
        }
    }
}
