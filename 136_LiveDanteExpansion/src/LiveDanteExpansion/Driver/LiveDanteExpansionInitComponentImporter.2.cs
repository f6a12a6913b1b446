/*
 * This class has an empty body and is exported as an IServerBootstrapComponent. All its behaviour
 * comes from InitComponentImporter specialised to ILiveDanteExpansionInitComponent.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib.Composition;

namespace LiveDanteExpansion.Driver {
	[Export(typeof(IServerBootstrapComponent))]
	sealed class LiveDanteExpansionInitComponentImporter : InitComponentImporter<ILiveDanteExpansionInitComponent>, IServerBootstrapComponent {
	}
}
