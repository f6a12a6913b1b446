/*
 * Exported through MEF as an IServerBootstrapComponent. Its only added behaviour is writing a
 * construction trace through the TraceConstructionExtension helper when it is created.
 */
using System.ComponentModel.Composition;

using PRIRORA.ZenleLin.Driver;
using PRIRORA.UtilsLib.Composition;

namespace ZenleLin.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class MemoryTree : InitComponentImporter<IZenleLinInitComponent>, IServerBootstrapComponent
    {
        internal MemoryTree()
        {
            TraceConstruction();
        }
        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
