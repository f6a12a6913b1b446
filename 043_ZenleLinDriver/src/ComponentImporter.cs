using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace ZenleLin.Driver
{
    /// <summary>
    /// Exported to the server bootstrap so that the ZenleLin init components get imported at
    /// start-up.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ComponentImporter : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
    }
}
