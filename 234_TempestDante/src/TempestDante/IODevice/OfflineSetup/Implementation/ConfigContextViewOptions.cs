#region Using Directives

using System.ComponentModel.Composition;

using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.Platform.Composition;

#endregion Using Directives

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// This class workarounds the stupid problem if the MEF import ordering of IConfiguresOfflineDevices
    /// and DanteDevicesHost should both import IOfflineSetupInitComponent's, that the InitComponent entry
    /// point never gets called, because IOfflineSetupInitComponent isn't explosed by
    /// IConfiguresOfflineDevices instance, and it never makes its way back up to DanteDevicesHost.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ConfigContextViewOptions : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
    {
        /// <summary>
        /// Initialize a new instance of <see cref="ConfigContextViewOptions"/>
        /// </summary>
        [ImportingConstructor]
        private ConfigContextViewOptions () {
            // Construction is traced when MEF builds this shared bootstrap part. This is the point
            // at which the imported IOfflineSetupInitComponent parts become reachable from the
            // server bootstrap.
            TraceConstruction();
        }

        /// <summary>
        /// Traces the construction of this component.
        /// </summary>
        public void TraceConstruction () => this.TraceConstructionExtension();
    }
}
