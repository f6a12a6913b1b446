/*
 * Drives the bridge device on top of the generic Dante device driver, keyed by device-level
 * parameter ids. The constructor calls FinishInit once the base constructor has run. Building IO
 * runs the base registration first and then SplitClientAndReplaceDomain. GPI channels come from
 * the GPI builder and diagnostic events from the event builder, with a new builder made on each
 * call.
 */
using System.Diagnostics;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace MadiBridge.Driver {
	[MadiBridgeDeviceContracts]
	[DeviceSpecification(64, 64, 4, 4, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
	[DeviceClassification("MADI Bridge", false)]
	internal sealed partial class RegistryLayoutDirectoryManager : DanteDeviceDriver<DeviceParameterId> {
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver");

		/// <summary>
		/// A second trace source, fixed at Information level and exposed as InfoTrace next to the
		/// default trace.
		/// </summary>
		private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver(info)", SourceLevels.Information);

		public override SeverityTraceSource Trace => trace;

		public override SeverityTraceSource InfoTrace => infoTrace;

		public RegistryLayoutDirectoryManager(IHostsDevices host, ushort indexOnHost)
			: base(host, indexOnHost) {
			// Runs only after the base constructor has taken the host and index.
			FinishInit();
		}

		protected override void BuildAndRegisterIO(Host netHost) {
			base.BuildAndRegisterIO(netHost);
			// Must stay after the base call; moved earlier, it would run before the base has built
			// and registered the IO.
			SplitClientAndReplaceDomain();
		}

		protected override DeviceIOBuilder GetGpiChannelsBuilder() {
			return new SelectionHelperDirectoryManager();
		}

		protected override DeviceIOBuilder GetDiagnosticEventsBuilder() {
			return new PaneOptionsDirectoryManager();
		}
	}
}
