/*
 * Shared MEF part exported as IServerBootstrapComponent, derived from InitComponentImporter over
 * IOfflineSetupInitComponent, the contract that FunctionListToolboxSite and
 * ProjectDictionaryToolboxSite export. Its constructor only records the construction through
 * TraceConstructionExtension.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "The InitComponentImporter does not own one of InitComponents, it is what owns collects and manages it"),
    Export(typeof(IServerBootstrapComponent)),
    PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MenuItemInvokerToolboxSite :
        InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private MenuItemInvokerToolboxSite()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
