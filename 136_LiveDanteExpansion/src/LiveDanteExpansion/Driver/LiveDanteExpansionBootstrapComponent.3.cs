/*
 * Exports this component to MEF as an IServerBootstrapComponent, and MEF builds it through the
 * importing constructor, which traces its construction.
 */
using System.ComponentModel.Composition;

using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class LiveDanteExpansionBootstrapComponent : InitComponentImporter<ILiveDanteExpansionInitComponent>, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF can use this private constructor because it carries ImportingConstructor, so no code
        /// outside the class can create it.
        /// </summary>
        [ImportingConstructor]
        LiveDanteExpansionBootstrapComponent()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
