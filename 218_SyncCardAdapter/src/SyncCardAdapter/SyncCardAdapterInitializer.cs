using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace SyncCardAdapter
{
    /// <summary>
    /// Exported through MEF so the server builds this component at start-up; all of its work
    /// happens in the constructor.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class SyncCardAdapterInitializer : ServerBootstrapComponent
    {
        private readonly IEnvironment environment;
        /// <summary>
        /// Initializes a new instance of the SyncCardAdapterInitializer class importing
        /// the specified IEnvironment instance.
        /// </summary>
        /// <param name="env">The I/O environment to use.</param>
        [ImportingConstructor]
        SyncCardAdapterInitializer([Import] IEnvironment env)
        {
            environment = env;
            // Registration runs as soon as the environment is imported, so the I/O exists before
            // any other use of this component.
            RegisterAllIO();
        }
        /// <summary>
        /// Installs the environment and registers the Sync card I/O.
        /// </summary>
        private void RegisterAllIO()
        {
            // Every caller goes through the one shared manager, so the environment is installed
            // into a single instance.
            Singleton<PRIRORA.SyncCardAdapterLib.SyncCardAdapterManager>.Instance.
                InstallEnvironmentAndTryRegisterAllIO(environment);
        }
    }
}
