/*
 * Exports a bootstrap component to MEF; all its behaviour comes from the generic importer base,
 * typed to the expansion's init components.
 */
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class DeviceDriverComponent : InitComponentImporter<ILiveDanteExpansionInitComponent>,
                                  IServerBootstrapComponent
    {
    }
}
