/*
 * MEF exports this importer as a server bootstrap component; it specializes InitComponentImporter
 * for IXLightBridgeInitComponent and traces itself once, from its constructor, as soon as it is
 * created.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.XLightBridge.Driver;
using System.ComponentModel.Composition;

namespace XLightBridge.Driver
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class InitComponentsImporter : InitComponentImporter<IXLightBridgeInitComponent>, IServerBootstrapComponent
	{
		internal InitComponentsImporter() : base()
		{
			TraceConstruction();
		}

		/// <summary>
		/// Public entry that just forwards to the TraceConstructionExtension extension method on
		/// this instance.
		/// </summary>
		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
	}
}
