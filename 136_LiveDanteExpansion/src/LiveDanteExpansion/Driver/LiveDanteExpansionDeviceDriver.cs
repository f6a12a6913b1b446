/*
 * Defines the driver for Live Dante Expansion devices and the factory that builds it.
 * DriverComposer registers the factory with the global Dante driver list, and the factory exposes
 * the shared classification. When a device is created, the driver runs base setup with its host
 * and index and then FinishInit. The driver supplies its own ConMon device host, gets its
 * messaging gateway from the environment's services, and exposes trace sources for its class.
 */
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.WelveZo.Device;
using System.Diagnostics;

namespace LiveDanteExpansion.Driver
{

	[DeviceClassification("Live Dante Expansion", false)]
	  [DeviceSpecification(0x40, 0x40, 0, 0, 0, 0)]
	internal sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
	{
		public LiveDanteExpansionDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
		{
			// FinishInit comes last, after the base constructor has received the host and index.
			this.FinishInit();
		}

		/// <summary>
		/// Static, so every driver instance shares these two trace sources. The second one is
		/// created with the Information level.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver");
		private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)", SourceLevels.Information);

		public override void BuildConMonDeviceHost()
		{
			base.ConMonDeviceHost = new RenraTroDeviceHost(this);
		}

		protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
		{
			// The gateway is taken from the environment's service registry, not constructed here.
			return environment.Services.Get<RenraTroMessagingGateway>();
		}
		public override SeverityTraceSource Trace
		{
			get
			{
				return trace;
			}
		}
		public override SeverityTraceSource InfoTrace
		{
			get
			{
				return infoTrace;
			}
		}
	}

	internal class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory
	{
		private readonly LiveDanteExpansionDeviceClassification classification;

		internal LiveDanteExpansionDeviceDriverFactory(LiveDanteExpansionDeviceClassification classification)
		{
			this.classification = classification;
		}

		public override DanteDeviceClassification DeviceClassification
		{
			get
			{
				return classification;
			}
		}

		public override System.Type DeviceType { get { return typeof(LiveDanteExpansionDeviceDriver); } }
		/// <summary>
		/// Each call makes a new driver for the given host and index on that host.
		/// </summary>
		protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
		{
			return new LiveDanteExpansionDeviceDriver(host, indexOnHost);
		}
	}

}
