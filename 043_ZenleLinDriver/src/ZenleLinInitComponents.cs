using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.UtilsLib.Composition;

namespace ZenleLin.Driver
{
    /// <summary>
    ///     Composition init exporter for ZenleLin driver inits.
    /// </summary>
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class ZenleLinInitComponents : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
    }
}
