/*
 * Exported through MEF as a server bootstrap component, so composition builds it with its private
 * importing constructor, which records the construction through an extension method.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.LiveDanteExpansion.Driver
{
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class LiveDanteExpansionInitComponentImporter : InitComponentImporter<ILiveDanteExpansionInitComponent>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private LiveDanteExpansionInitComponentImporter()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
