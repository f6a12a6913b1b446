/*
 * Exported through MEF as an IServerBootstrapComponent, this InitComponentImporter over
 * ILiveDanteExpansionInitComponent traces its construction when MEF builds it.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LiveDanteExpansionBootstrapComponent : InitComponentImporter<ILiveDanteExpansionInitComponent>, IServerBootstrapComponent
    {
        /// <summary>
        /// Private, so only MEF, via ImportingConstructor, creates instances.
        /// </summary>
        [ImportingConstructor]
        private LiveDanteExpansionBootstrapComponent()
        {
            TraceConstruction();
        }

        public void TraceConstruction() => this.TraceConstructionExtension();
    }
}
