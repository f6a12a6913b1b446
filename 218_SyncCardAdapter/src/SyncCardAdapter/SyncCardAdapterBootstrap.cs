/*
 * Exported server bootstrap component; when composition constructs it with an imported
 * IEnvironment, it hands that environment straight to the SyncCardAdapterManager singleton.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace SyncCardAdapter
{
    [Export(typeof (IServerBootstrapComponent))]
    class SyncCardAdapterBootstrap : ServerBootstrapComponent
    {
        private readonly IEnvironment environment;

        [ImportingConstructor]
        private SyncCardAdapterBootstrap([Import] IEnvironment environment)
        {
            this.environment = environment;
            InitializeInstance();
        }

        private void InitializeInstance()
        {
            // When Options.SupportsTcm is false, every adapter is told to force routable IO
            // registration, even if no sync card has been detected.
            Singleton<SyncCardAdapterManager>.Instance.InstallEnvironmentAndTryRegisterAllIO(environment);
        }
    }
}
