/*
 * A shared server bootstrap component whose behaviour comes wholly from InitComponentImporter,
 * specialised for offline setup init components.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DockingPaneStreamMemoryResolver : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
    {
    }
}
