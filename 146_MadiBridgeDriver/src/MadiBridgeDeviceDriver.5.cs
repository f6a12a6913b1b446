/*
 * Declares the MADI Bridge device driver, which its classification and specification attributes
 * describe to the framework, and plugs in its own GPI and diagnostic event builders. The
 * constructor calls FinishInit once the base constructor has run. IO registration runs the base
 * registration before ExtractGroupAndClearServer. The class is partial, so these members share
 * state with its other parts.
 */
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace MadiBridge.Driver
{
  [DeviceClassification("MADI Bridge", false)]
  [DeviceSpecification(
    64,
    64,
    4,
    4,
    0,
    0,
    ImplementsRenraTroProtocol = true,
    PsuCount = 2)]
  [MadiBridgeDeviceContracts]
	internal sealed partial class MadiBridgeDeviceDriver : DanteDeviceDriver<DeviceParameterId>
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver");
		/// <summary>
		/// Created at SourceLevels.Information, kept apart from the main trace source and exposed
		/// through InfoTrace.
		/// </summary>
		private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver(info)", SourceLevels.Information);


		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}

		public override SeverityTraceSource InfoTrace
		{
			get { return infoTrace; }
		}


    public MadiBridgeDeviceDriver(IHostsDevices host, ushort indexOnHost) :
      base(host, indexOnHost)
    {
      FinishInit();
    }


		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);
      // Called only after the base registration has finished building and registering IO.
      ExtractGroupAndClearServer();
		}

		protected override DeviceIOBuilder GetGpiChannelsBuilder()
		{
			// Returns a fresh builder on each call; for each profile it yields four GPI inputs or
			// four outputs.
			return new MadiBridgeGpiChannelsBuilder();
		}

		protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
		{
			return new MadiBridgeDiagnosticEventsBuilder();
		}
	}
}
