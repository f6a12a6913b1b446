using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace SyncCardAdapter
{
    /// <summary>
    /// Exported through MEF as a server bootstrap component. The importing constructor receives the
    /// environment and registers all sync card IO at once, through the SyncCardAdapterManager
    /// singleton, as soon as composition creates this object.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class SyncCardAdapterBootstrap: IServerBootstrapComponent
    {
        readonly IEnvironment environment;

        [ImportingConstructor]
        SyncCardAdapterBootstrap([Import] IEnvironment environment)
        {
            this.environment = environment;

            RegisterAllIO();
        }

        void RegisterAllIO()
        {
            Singleton<SyncCardAdapterManager>.Instance.RegisterAllIO(environment);
        }
    }
}
