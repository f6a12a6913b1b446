/*
 * Bootstrap component exported through MEF as IServerBootstrapComponent and derived from
 * InitComponentImporter of IZenleLinInitComponent. Its constructor traces construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ZenleLin.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class TreeNodeSetEditorSerializer : InitComponentImporter<IZenleLinInitComponent>,
                                          IServerBootstrapComponent
    {
        internal TreeNodeSetEditorSerializer()
        {
            // Construction is traced each time an instance is created.
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
