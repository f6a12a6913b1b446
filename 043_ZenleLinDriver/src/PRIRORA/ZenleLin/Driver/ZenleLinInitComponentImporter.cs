/*
 * Registers an importer of IZenleLinInitComponent parts as a server bootstrap component. The MEF
 * Export attribute publishes it under the bootstrap interface contract, so composition can find it
 * by that interface. The constructor records its own construction in the trace by calling
 * TraceConstructionExtension through that interface.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.ChannelArgs;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib.Collections.Interfaces;
using PRIRORA.UtilsLib.General;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.ZenleLin.Driver;

[Export(typeof(PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent))]
internal sealed class ZenleLinInitComponentImporter : PRIRORA.UtilsLib.Platform.Composition.InitComponentImporter<IZenleLinInitComponent>, PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent
{
	internal ZenleLinInitComponentImporter()
	{
		TraceConstruction();
	}

	/// <summary>
	/// The cast to the interface makes the call bind to the extension method defined for
	/// IServerBootstrapComponent.
	/// </summary>
	public void TraceConstruction()
	{
		((PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent)this).TraceConstructionExtension();
	}
}
