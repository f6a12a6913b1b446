/*
 * Exposes the bridge to the composition container as an IServerBootstrapComponent export, built on
 * InitComponentImporter typed for IBlacklightBridgeInitComponent; the constructor traces
 * construction by forwarding to TraceConstructionExtension.
 */
namespace BlacklightIIBridge.Driver {
	using System.ComponentModel.Composition;
	using PRIRORA.BlacklightIIBridge.Driver;
	using PRIRORA.UtilsLib.Platform.Composition;

	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class BootstrapComponent : InitComponentImporter<IBlacklightBridgeInitComponent>, IServerBootstrapComponent {
		internal BootstrapComponent() {
			this.TraceConstruction();
		}

		public void TraceConstruction() {
			this.TraceConstructionExtension();
		}
	}
}
