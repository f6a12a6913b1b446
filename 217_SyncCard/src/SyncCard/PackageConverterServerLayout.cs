/*
 * Pairs a receive port and a transmit port into one MIDI port. The constructor takes a port id
 * from the FunctionSetServerLayout singleton and creates both ports, with transmit sending through
 * hardware.FormatPane. It then registers the instance with that singleton. QuoteReference later
 * connects both ports to the MIDI router through a layout built from OutlineTypeServerLayout and
 * registers that layout's domains with the NetManager service.
 */
using System.Linq;
using PRIRORA.IODevice;
using MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	/// <summary>
	/// Definition of MIDI port on a SyncCard I/O
	/// </summary>
	public sealed class PackageConverterServerLayout : FormServiceServerLayout
	{
		readonly MethodProviderServerLayout receivePort;
		readonly ProcessSettingsServerLayout transmitPort;
		readonly int portId;

		public PackageConverterServerLayout(SeverityTraceSource traceSource, MenuResolverServerLayout hardware)
		{
			// Each instance takes its own id at construction.
			this.portId = Singleton<FunctionSetServerLayout>.Instance.UnregisterBitmap();
			this.receivePort = new MethodProviderServerLayout(traceSource);
			this.transmitPort = new ProcessSettingsServerLayout(hardware.FormatPane, traceSource);
			// Registration comes last, so the instance is passed to ShowBookmark only after all
			// its fields are assigned.
			Singleton<FunctionSetServerLayout>.Instance.ShowBookmark(this);
		}

		public int DeployIcon
		{
			get { return this.portId; }
		}

		public MethodProviderServerLayout PrintStub
		{
			get { return this.receivePort; }
		}

		public ProcessSettingsServerLayout DisconnectAspect
		{
			get { return this.transmitPort; }
		}

		public void QuoteReference(StoreTableServerLayout storeTable, SubHost subHost)
		{

			var layout = new PluginTypeServerLayout(subHost, new OutlineTypeServerLayout());
			var midiRouter = storeTable.Services.DisconnectAspect<BuilderStreamServerLayout>();
			// First() throws InvalidOperationException if the layout yields no entries, and the
			// same applies to the transmit side below.
			midiRouter.DisconnectAspect.QuoteReference(
				this.receivePort,
				layout.NavigateDialog.First().Quote);
			midiRouter.QuoteReference.QuoteReference(
				transmitPort,
				layout.CopyEmulator.First().Quote);
			// Domain registration happens only after both router connections succeed.
			storeTable.Services.DisconnectAspect<PRIRORA.SolraLor.NetManager>().Domains.Register(
				layout.ShowXmlFile.ToArray());
		}
	}
}
