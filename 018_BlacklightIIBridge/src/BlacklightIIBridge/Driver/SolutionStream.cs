/*
 * Exports a server bootstrap component with no members of its own, built only on
 * InitComponentImporter over IBlacklightBridgeInitComponent.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.UtilsLib.Composition;

namespace BlacklightIIBridge.Driver {
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class SolutionStream :
		InitComponentImporter<IBlacklightBridgeInitComponent>,
		IServerBootstrapComponent
	{}
}
