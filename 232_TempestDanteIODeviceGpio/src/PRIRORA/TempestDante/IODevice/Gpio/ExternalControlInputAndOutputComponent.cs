/*
 * Connects a Dante device's external-control switch parameter to GPIO routing. The input driver
 * listens for switch value changes and publishes the switch state as GPIO 1, high or low. The
 * output driver turns routed GPIO 1 states into switch set requests. The MEF-exported builder
 * waits for a device to be integrated, then creates a GpioPortDriver for that device's
 * external-control IO collection and registers its routable IO with the GPI registry. The provider
 * exposes the imported GPI signal streamer to MEF consumers.
 */
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Gpio
{
	[Export(typeof(IProvidesDanteDeviceSignalStreamer))]
	internal sealed class GpiSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
	{
		private IStreamsSignalTypes signalStreamer;

		[ImportingConstructor]
		private GpiSignalStreamerProvider(GpiSignalStreamer signalStreamer)
		{
			SignalStreamer = signalStreamer;
		}

		public IStreamsSignalTypes SignalStreamer
		{
			get
			{
				return signalStreamer;
			}
			private set
			{
				signalStreamer = value;
			}
		}
	}

	internal sealed class SwitchInputDriver : InputDriverBase
	{
		private readonly DeviceIO deviceIO;

		private readonly SwitchDeviceParameter switchParameter;

		public DeviceIO DeviceIO
		{
			get
			{
				return deviceIO;
			}
		}

		public override int Index
		{
			get
			{
				return DeviceIO.NetIO.Index;
			}
		}

		public SwitchInputDriver(DeviceIO deviceIO)
			: base(1)
		{
			this.deviceIO = deviceIO;
			// Only the first switch parameter is used; if there is none, no handler is attached
			// and this driver never publishes states.
			switchParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
			if (switchParameter != null)
			{
				switchParameter.ValueUpdated += HandleSwitchValueUpdated;
			}
		}

		private void HandleSwitchValueUpdated(object sender, EventArgs e)
		{
			ApplyStates(CreateStates());
		}

		private GpioCollection CreateStates()
		{
			// Builds a one-entry collection in which GPIO number 1 is High when FormattedValue is
			// true and Low otherwise.
			return new GpioCollection(new PRIRORA.NetworkTypes.GpioLib.Gpio(1, switchParameter.FormattedValue ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.High : PRIRORA.NetworkTypes.GpioLib.Gpio.State.Low));
		}
	}

	internal sealed class SwitchOutputDriver : OutputDriverBase
	{
		private readonly DeviceIO deviceIO;

		private readonly SwitchDeviceParameter switchParameter;

		public DeviceIO DeviceIO
		{
			get
			{
				return deviceIO;
			}
		}

		public override int Index
		{
			get
			{
				return DeviceIO.NetIO.Index;
			}
		}

		public SwitchOutputDriver(DeviceIO deviceIO)
			: base(1)
		{
			this.deviceIO = deviceIO;
			switchParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
		}

		protected override void UpdateHardware()
		{
			foreach (var gpio in base.States.GpioList.WhereNotNull())
			{
				// GPIO numbers are one-based, so the range check keeps only number 1 (index 0);
				// any other number is ignored.
				var index = gpio.Number - 1;
				if (index >= 0 && index < 1)
				{
					switchParameter.RequestSet(gpio.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.High);
				}
			}
		}
	}

	[Export(typeof(DeviceComponentBuilder))]
	internal sealed class ExternalControlComponentBuilder : DeviceComponentBuilder
	{
		private readonly GpiIORegistry registry;

		[ImportingConstructor]
		private ExternalControlComponentBuilder(GpiIORegistry registry)
		{
			this.registry = registry;
		}

		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			var deviceIOCollection = danteDeviceDriver.GetDeviceIOCollection(SubHostId.ExternalControlInputAndOutput);
			// A device with no external-control IO collection gets no port driver and registers
			// nothing.
			if (deviceIOCollection != null)
			{
				new GpioPortDriver(deviceIOCollection).RegisterRoutableIO(registry);
			}
		}
	}
}
