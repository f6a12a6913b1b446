using PRIRORA.ZenleLin.Driver;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace ZenleLin.Driver
{
    /// <summary>
    /// Exported through MEF, so the host discovers it as an IServerBootstrapComponent and imports
    /// the IZenleLinInitComponent parts.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ZenleLinPluginBootstrapper : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
        internal ZenleLinPluginBootstrapper()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
