using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.Driver
{
	/// <summary>
	///   The <b>Live Dante Expansion</b> driver, which enables communication with a Dante
	///   Expansion device.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class LiveDanteExpansionBootstrap : InitComponentImporter<ILiveDanteExpansionInitComponent>,
		IServerBootstrapComponent
	{
		/// <summary>
		/// MEF calls this private constructor when the bootstrap export is composed at server
		/// startup.
		/// </summary>
		[ImportingConstructor]
		private LiveDanteExpansionBootstrap()
		{
			TraceConstruction();
		}

		/// <summary cref="ServerBootstrapComponentExtensions.TraceConstructionExtension" />
		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
	}

	/// <summary>
	///   The <b>Live Dante Expansion</b> driver, which enables communication with a Dante
	///   Expansion device.
	/// </summary>
	[DeviceClassification("Live Dante Expansion", false)]
	[DeviceSpecification(64, 64, 0, 0, 0, 0)]
	internal sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
	{
		/// <summary>
		/// Both trace sources are static, so every driver instance shares them; the "(info)" suffix
		/// keeps the summary source apart from the detail source.
		/// </summary>
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver");

		/// <summary>
		/// This source is created at Information level, so it carries summary messages while detail
		/// stays on the plain trace source.
		/// </summary>
		private static readonly SeverityTraceSource infoTrace =
			new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)",
				System.Diagnostics.SourceLevels.Information);

		public LiveDanteExpansionDeviceDriver(IHostsDevices host, ushort indexOnHost)
			: base(host, indexOnHost)
		{
			// FinishInit runs from this sealed constructor after the base constructor, so every
			// override on this class, such as Trace and InfoTrace, already resolves to this type's
			// values.
			this.FinishInit();
		}

		public override void BuildConMonDeviceHost()
		{
			// We build our own ConMon device host to process vendor specific responses.
			this.ConMonDeviceHost = new RenraTroDeviceHost(this);
		}

		/// <summary>
		///   Return the ConMonMessagingGateway to use for this environment.
		/// </summary>
		protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
		{
			// The gateway is looked up by its concrete vendor type, so an environment whose
			// services do not register RenraTroMessagingGateway cannot supply one for this
			// driver.
			return environment.Services.Get<RenraTroMessagingGateway>();
		}

		/// <summary>
		///   Trace source for use with this device driver.
		/// </summary>
		public override SeverityTraceSource Trace => trace;

		/// <summary>
		///   Summary information as/vs debugging trace detail trace source for use with this driver.
		/// </summary>
		public override SeverityTraceSource InfoTrace => infoTrace;

	}

	/// <summary>
	///   Build a device driver for a Dante Expansion device.
	/// </summary>
	internal class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory
	{
		private readonly LiveDanteExpansionDeviceClassification classification;

		internal LiveDanteExpansionDeviceDriverFactory(LiveDanteExpansionDeviceClassification classification)
		{
			this.classification = classification;
		}

		/// <summary>Device classification supported by this factory.</summary>
		public override DanteDeviceClassification DeviceClassification => classification;

		/// <summary>
		///   Specific device type driver built by this factory, upon success.
		/// </summary>
		public override Type DeviceType => typeof(LiveDanteExpansionDeviceDriver);

		/// <summary cref="DeviceDriverFactory" />
		protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
		{
			// The factory does not pass its classification to the driver; the driver's
			// classification comes from its own attributes, 64 inputs and 64 outputs.
			return new LiveDanteExpansionDeviceDriver(host, indexOnHost);
		}
	}
}
