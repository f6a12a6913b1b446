/*
 * Exported as a shared server bootstrap component. Its base type is parameterised with
 * IOfflineSetupInitComponent, the contract that the grouping maintainer and the route transfer
 * part export. Those parts act only once they are constructed, because they subscribe to registry
 * events in their constructors.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    ///   Forces the runtime to instantiate IOfflineSetupInitComponent parts when the server is bootstrapped.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Maintainability", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "MEF")]
    [Export (typeof (IServerBootstrapComponent))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class OfflineSetupInitComponentsBootstrapper : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private OfflineSetupInitComponentsBootstrapper ()
        {
            this.TraceConstruction ();
        }

        public void TraceConstruction ()
        {
            ((IServerBootstrapComponent) this).TraceConstructionExtension ();
        }
    }
}
