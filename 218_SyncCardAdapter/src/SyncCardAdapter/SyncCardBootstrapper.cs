/*
 * Exported through MEF as a server bootstrap component. When the container constructs it with the
 * imported environment, it at once hands that environment to the shared SyncCardAdapterManager,
 * which installs it and tries to register all sync card IO.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace SyncCardAdapter
{
    [Export(typeof(IServerBootstrapComponent))]
    class SyncCardBootstrapper : ServerBootstrapComponent
    {
        private readonly IEnvironment environment;

        [ImportingConstructor]
        SyncCardBootstrapper([Import] IEnvironment environment)
        {
            this.environment = environment;
            RegisterAllIO();
        }

        private void RegisterAllIO()
        {
            var adapterManager = Singleton<SyncCardAdapterManager>.Instance;
            adapterManager.InstallEnvironmentAndTryRegisterAllIO(environment);
        }
    }
}
