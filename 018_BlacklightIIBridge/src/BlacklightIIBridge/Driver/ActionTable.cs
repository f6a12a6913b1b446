/*
 * Registers a server bootstrap component with the composition container and traces its creation.
 * The class inherits its import behaviour from InitComponentImporter for
 * IBlacklightBridgeInitComponent parts, and adds only the construction trace.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.Diagnostics;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Composition;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Dante.Control;
using PRIRORA.UtilsLib.Platform.Composition;

using PRIRORA.BlacklightIIBridge.Driver.Emulation;

namespace BlacklightIIBridge.Driver
{
	[Export( typeof(IServerBootstrapComponent) )]
	internal sealed class ActionTable : InitComponentImporter<IBlacklightBridgeInitComponent>, IServerBootstrapComponent
	{
		/// <summary>
		/// Runs the construction trace as soon as the object exists, so each instance is recorded
		/// once.
		/// </summary>
		internal ActionTable()
		{
			this.TraceConstruction();
		}

		public void TraceConstruction()
		{
			// Passes this instance to the shared extension, which does the actual tracing.
			ServerBootstrapComponentExtensions.TraceConstructionExtension( this );
		}
	}
}
