/*
 * Runs at server start through MEF as an IServerBootstrapComponent. Constructing it with the
 * imported IEnvironment is its only action. It passes that environment to SyncCardAdapterManager,
 * which installs it and tries to register all IO.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace SyncCardAdapter
{
    [Export(typeof(IServerBootstrapComponent))]
    class PathSettingsActivityService : IServerBootstrapComponent
    {
        private readonly IEnvironment environment;

        [ImportingConstructor]
        private PathSettingsActivityService([Import] IEnvironment environment)
        {
            this.environment = environment;

            RegisterAllIO();
        }

        private void RegisterAllIO()
        {
            Singleton<SyncCardAdapterManager>.Instance.InstallEnvironmentAndTryRegisterAllIO(environment);
        }
    }
}
