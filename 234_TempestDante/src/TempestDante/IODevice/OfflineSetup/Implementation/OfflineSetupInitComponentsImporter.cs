using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Imports all <see cref="IOfflineSetupInitComponent"/> instances for initialization on server bootstrap.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class OfflineSetupInitComponentsImporter : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
    {
    }
}
