/*
 * Connects the GPIO of Dante devices to GPI routing through MEF exports.
 * GpioSignalStreamerProvider hands out an imported GpiSignalStreamer as the device signal
 * streamer. InputDriver and OutputDriver each bind one GPIO to the first SwitchDeviceParameter of
 * a DeviceIO. Input flows from parameter updates into ApplyStates, and output flows from
 * UpdateHardware into RequestSet. When a Dante device is integrated, GpioComponentBuilder wraps
 * its Gpi DeviceIO collection in a GpioPortDriver and registers it with the shared GpiIoRegistry.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Gpio;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Gpio
{
	[Export(typeof (IProvidesDanteDeviceSignalStreamer))]
	internal sealed class GpioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
	{
		#region Constructors

		/// <summary>
		/// The composition container calls this non-public constructor and supplies the
		/// GpiSignalStreamer.
		/// </summary>
		[ImportingConstructor]
		private GpioSignalStreamerProvider(GpiSignalStreamer signalStreamer)
		{
			SignalStreamer = signalStreamer;
		}

		#endregion

		#region Props and Indexers

		public IStreamsSignalTypes SignalStreamer { get; private set; }

		#endregion
	}

	internal sealed class InputDriver : InputDriverBase
	{
		#region Constructors

		public InputDriver(DeviceIO deviceIO)
			: base(1)
		{
			DeviceIO = deviceIO;

			// Only the first SwitchDeviceParameter is used; if there is none, no handler is
			// attached and this driver never reports input.
			StateParameter =
				DeviceIO.DeviceParameters.OfType<SwitchDeviceParameter>()
					.FirstOrDefault();

			if (StateParameter != null)
			{
				StateParameter.ValueUpdated += HandleStateValueUpdated;
			}
		}

		#endregion

		#region Private Fields

		private static readonly SeverityTraceSource Log =
			new SeverityTraceSource("TempestDante.IODevice.Gpio.InputDriver",
				SourceLevels.Information);

		#endregion

		#region Props and Indexers

		private SwitchDeviceParameter StateParameter { get; }

		public DeviceIO DeviceIO { get; }

		/// <summary>
		/// DeviceIO.NetIO must be a Domain, or reading Index throws InvalidCastException;
		/// Convert.ToInt32 throws if the domain index falls outside the int range.
		/// </summary>
		public override int Index => Convert.ToInt32(((Domain) DeviceIO.NetIO).Index);

		#endregion

		#region Methods

		/// <summary>
		/// Each parameter value update rebuilds the full one-entry collection from the current
		/// value and applies it, so repeated updates with the same value resend the same state.
		/// </summary>
		private void HandleStateValueUpdated(object sender, EventArgs e)
		{
			Log.TraceInformation(
				$"Received GPI Input data from Dante device address '{NetManager.Instance.Domains.Lookup(((Domain) DeviceIO.NetIO).Address)}' {States}"
				);

			ApplyStates(BuildGpioCollection());
		}

		private GpioCollection BuildGpioCollection()
		{
			// Number 1 is the only GPIO, matching base(1); FormattedValue true becomes Set and
			// false becomes NotSet. StateParameter is non-null here because the handler is
			// subscribed only when it was found.
			var gpio = new PRIRORA.NetworkTypes.GpioLib.Gpio(Convert.ToInt16(1),
				StateParameter.FormattedValue
					? PRIRORA.NetworkTypes.GpioLib.Gpio.State.Set
					: PRIRORA.NetworkTypes.GpioLib.Gpio.State.NotSet);

			return new GpioCollection(gpio);
		}

		#endregion
	}

	internal sealed class OutputDriver : OutputDriverBase
	{
		#region Constructors

		public OutputDriver(DeviceIO deviceIO)
			: base(1)
		{
			DeviceIO = deviceIO;

			// No event subscription is made for output, and the parameter may be null;
			// UpdateHardware checks for that.
			StateParameter =
				DeviceIO.DeviceParameters.OfType<SwitchDeviceParameter>()
					.FirstOrDefault();
		}

		#endregion

		#region Private Fields

		private static readonly SeverityTraceSource Log =
			new SeverityTraceSource("TempestDante.IODevice.Gpio.OutputDriver",
				SourceLevels.Information);

		#endregion

		#region Props and Indexers

		private SwitchDeviceParameter StateParameter { get; }

		public DeviceIO DeviceIO { get; }

		public override int Index => Convert.ToInt32(((Domain) DeviceIO.NetIO).Index);

		#endregion

		#region Methods

		protected override void UpdateHardware()
		{
			Log.TraceInformation(
				$"Updating Dante device address '{NetManager.Instance.Domains.Lookup(((Domain) DeviceIO.NetIO).Address)}' GPO states with {States}");

			// Null entries in the GPIO list are skipped before the loop.
			var states = States.GpioList.WhereNotNull();
			foreach (var state in states)
			{
				// Gpio numbers are 1-based, so number 1 maps to index 0; only that index is
				// accepted, because the driver was built with base(1) and has a single switch
				// parameter. Any other number is ignored, as is any state when the device has no
				// SwitchDeviceParameter.
				var index = state.Number - 1;
				if ((index >= 0) && (index < 1) && (StateParameter != null))
				{
					StateParameter.RequestSet(state.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.Set);
				}
			}
		}

		#endregion
	}

	[Export(typeof (DeviceComponentBuilder))]
	internal sealed class GpioComponentBuilder : DeviceComponentBuilder
	{
		#region Private Fields

		private readonly GpiIoRegistry gpiIoRegistry;

		#endregion

		#region Constructors

		/// <summary>
		/// The private constructor is called by MEF; the registry is the process-wide singleton.
		/// </summary>
		private GpioComponentBuilder()
		{
			gpiIoRegistry = GpiIoRegistry.Instance;
		}

		#endregion

		#region Methods

		protected override void HandleDeviceIntegrated(
			DanteDeviceDriver danteDeviceDriver)
		{
			// The base handling runs first, before the GPI port is registered.
			base.HandleDeviceIntegrated(danteDeviceDriver);

			var deviceIoCollection =
				danteDeviceDriver.GetDeviceIOCollection(SubHostId.Gpi);
			// A device whose driver returns no Gpi collection gets no port driver and is not
			// registered.
			if (deviceIoCollection != null)
			{
				var gpiGpioPortDriver = new GpioPortDriver(deviceIoCollection);
				gpiGpioPortDriver.RegisterRoutableIO(gpiIoRegistry);
			}
		}

		#endregion
	}
}
