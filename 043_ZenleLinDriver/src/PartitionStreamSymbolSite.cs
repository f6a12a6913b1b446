using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ZenleLin.Driver
{
    /// <summary>
    /// Exported through MEF so the server picks it up at start-up and imports every
    /// IZenleLinInitComponent.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PartitionStreamSymbolSite : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
        internal PartitionStreamSymbolSite()
        {
            TraceConstruction();
        }

        /// <summary>
        /// Called from the constructor so that creating the component is logged.
        /// </summary>
        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
