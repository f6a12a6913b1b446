/*
 * Exports to MEF a bootstrap component whose generic base imports ILiveDanteExpansionInitComponent
 * parts. Building it records the construction through a trace extension.
 */
using System.ComponentModel.Composition;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace LiveDanteExpansion.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LiveDanteExpansionInitComponentImporter : InitComponentImporter<ILiveDanteExpansionInitComponent>, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF can call this private constructor because it is marked as the importing constructor.
        /// </summary>
        [ImportingConstructor]
        private LiveDanteExpansionInitComponentImporter() { TraceConstruction(); }

        public void TraceConstruction() { this.TraceConstructionExtension(); }

    }
}
