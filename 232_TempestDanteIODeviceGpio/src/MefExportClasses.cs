/*
 * Wires a one-GPIO Dante device into the routing engine through MEF exports. One export hands out
 * the GPI signal streamer. The input driver turns each update of the device's first switch
 * parameter into a one-entry GPIO collection and applies it, and the output driver writes GPIO 1's
 * state back to that same kind of parameter. When a device is integrated, the builder makes a port
 * driver from its GPI IO collection and registers it with the shared registry. Both drivers use
 * only the first SwitchDeviceParameter found; without one, the input never receives updates and
 * the output never writes.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Gpio;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.Gpio
{
	using Gpio = PRIRORA.NetworkTypes.GpioLib.Gpio;

	#region Routing

	[Export(typeof(IProvidesDanteDeviceSignalStreamer))]
	internal sealed class ReferenceScopeConditionSet : IProvidesDanteDeviceSignalStreamer
	{

		#region Constructors

		/// <summary>
		/// MEF calls this private constructor and supplies the GPI streamer export; exposing it
		/// through the property is the class's whole job.
		/// </summary>
		[ImportingConstructor]
		private ReferenceScopeConditionSet(GpiSignalStreamer signalStreamer)
		{
			SignalStreamer = signalStreamer;
		}

		#endregion

		#region Properties

		public IStreamsSignalTypes SignalStreamer { get; private set; }

		#endregion

	}

	#endregion

	#region Input

	internal sealed class MenuEventArgsConditionSet : InputDriverBase
	{

		#region Static

		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Gpio.InputDriver", SourceLevels.Information);

		#endregion

		#region Instance

		private readonly SwitchDeviceParameter m_StateParameter;
		private readonly DeviceIO m_DeviceIO;

		public MenuEventArgsConditionSet(DeviceIO deviceConfig) : base(1)
		{
			m_DeviceIO = deviceConfig;

			// FirstOrDefault gives null when the device has no switch parameter, so every later
			// use checks for null first.
			m_StateParameter = m_DeviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();

			// Only need state parameter read until support for GPO needs to pass.
			if (StateParameter != null) StateParameter.ValueUpdated += HandleStateUpdate;
		}

		private SwitchDeviceParameter StateParameter { get { return m_StateParameter; } }
		public DeviceIO DeviceIO { get { return m_DeviceIO; } }
		public override Int32 Index { get { return DeviceIO.NetIO.Index; } }

		/// <summary>
		/// Runs only on ValueUpdated, which is subscribed only when the parameter exists, so
		/// StateParameter is non-null here; States is logged before ApplyStates replaces it.
		/// </summary>
		private void HandleStateUpdate(Object sender, EventArgs e)
		{
			TraceSource.TraceInformation(String.Format("Received GPI Input data from Dante device address '{0}' {1}",
				DeviceIO.NetIO.Address, States));

			ApplyStates(CreateStateCollectionRepresentation());
		}

		// NOTE: Creating a new Gpio Collection for each update is considered better than locking the existing one for updates > 1Hz.
		private GpioCollection CreateStateCollectionRepresentation()
		{
			// A true FormattedValue maps to ON and anything else to OFF, always as GPIO number 1.
			return new GpioCollection(new Gpio(1, StateParameter.FormattedValue ? Gpio.State.ON : Gpio.State.OFF));
		}
		#endregion
	
	}

	#endregion


	#region Output

	internal sealed class ActivityConverterConditionSet : OutputDriverBase
	{

		#region Static

		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Gpio.OutputDriver", SourceLevels.Information);

		#endregion

		#region Instance

		private readonly SwitchDeviceParameter m_StateParameter;
		private readonly DeviceIO m_DeviceIO;

		public ActivityConverterConditionSet(DeviceIO deviceConfig) : base(1)
		{
			m_DeviceIO = deviceConfig;
			m_StateParameter = m_DeviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
		}

		private SwitchDeviceParameter StateParameter { get { return m_StateParameter; } }
		public DeviceIO DeviceIO { get { return m_DeviceIO; } }
		public override Int32 Index { get { return DeviceIO.NetIO.Index; } }

		protected override void UpdateHardware()
		{
			TraceSource.TraceInformation(String.Format("Updating Dante device address '{0}' GPO states with {1}", DeviceIO.NetIO.Address, States));

			// Update Parameters
			foreach (Gpio gpio in States.GpioList.WhereNotNull())
			{
				// GPIO numbers are one-based, and the range check lets only port 0 through, so
				// only GPIO 1 is written; for example, GPIO 2 gives port 1 and is skipped.
				Int32 portNumber = gpio.Number - 1;
				if (portNumber >= 0 && portNumber < 1)
				{
					if (StateParameter != null) StateParameter.RequestSet(gpio.Status == Gpio.State.ON);
				}
			}
		}

		#endregion

	}

	#endregion


	#region DeviceConstruction

	[Export(typeof(DeviceComponentBuilder))]
	internal sealed class StubDictionaryConditionSet : DeviceComponentBuilder
	{

		#region Instance

		private readonly GpiIoRegistry m_Registry;

		private StubDictionaryConditionSet()
		{
			// The singleton registry is captured once, and every integrated device registers into
			// it.
			m_Registry = GpiIoRegistry.Instance;
		}

		protected override void HandleDeviceIntegrated(DanteDeviceDriver deviceDriver)
		{
			base.HandleDeviceIntegrated(deviceDriver);

			// Devices without a GPI IO collection get no port driver and are never registered.
			DeviceIOCollection gpioIoCollection = deviceDriver.GetDeviceIOCollection(SubHostId.GPI);
			if (gpioIoCollection != null)
			{
				GpioPortDriver driver = new GpioPortDriver(gpioIoCollection);
				driver.RegisterRoutableIO(m_Registry);
			}
		}

		#endregion

	}

	#endregion

}
