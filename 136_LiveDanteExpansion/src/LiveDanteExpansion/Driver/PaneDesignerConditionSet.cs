/*
 * Exported to MEF as an IServerBootstrapComponent and built on InitComponentImporter for
 * ILiveDanteExpansionInitComponent; MEF creates it and its constructor writes a construction
 * trace.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib.Composition;

namespace LiveDanteExpansion.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PaneDesignerConditionSet
        : InitComponentImporter<ILiveDanteExpansionInitComponent>, IServerBootstrapComponent
    {
        /// <summary>
        /// Being private, this constructor can only be reached by MEF through ImportingConstructor,
        /// not by new.
        /// </summary>
        [ImportingConstructor]
        private PaneDesignerConditionSet()
        {
            this.TraceConstruction();
        }

        public void TraceConstruction() => this.TraceConstructionExtension();
    }
}
