using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// MEF discovers this importer through the IServerBootstrapComponent export, so removing the
    /// attribute stops the ZenleLin init components from being gathered at server start.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ZenleLinInitComponentImporter : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
        internal ZenleLinInitComponentImporter()
            : base()
        {
            TraceConstruction();
        }
        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
