/*
 * Connects generic controllers to MADI port drivers and supplies assigner functions for port
 * redundancy and device setting. A shared, exported configurator walks each primary port and hands
 * every imported indexed-device controller each device index on that port.
 * Redundancy-enabled-state functions are made per port, as main or backup depending on whether the
 * port's host index is even, and LinkMainAndBackup then joins each backup to the main before it. A
 * pair status function mirrors a redundant pair driver onto an LED, and SetDevice applies incoming
 * device settings by forcing or clearing devices through a device manager, logging each outcome.
 */
using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BulkIO.GenericControl
{
	/// <summary>
	/// Exported with a shared creation policy, so one instance serves all importers; the
	/// controllers it drives come from the Components of the InitComponentImporter base.
	/// </summary>
	[System.ComponentModel.Composition.Export(typeof(IConfiguresImportedControllers))]
	[System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	internal class IndexedDeviceControllerConfigurator : InitComponentImporter<IControlsIndexedDevice>, IConfiguresImportedControllers
	{
		/// <summary>
		/// Each port is treated as hosting device indices 0 and 1, and the while loop below runs
		/// exactly this many times per port.
		/// </summary>
		private const int DeviceIndicesPerPort = 2;

		void PRIRORA.BulkIO.GenericControl.IConfiguresImportedControllers.ConfigureImportedControllers(
		IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
		{
			foreach (MainDspCorePrimaryMadiPortDriver port in ports)
			{
				// The cast assumes the port's DevicesHost is the concrete DevicesHost type; any
				// other implementation makes this line throw InvalidCastException.
				DeviceCollection hostedDevices = ((DevicesHost)port.DevicesHost).HostedDevices;
				int deviceIndex = 0;
				int deviceIndexCount = DeviceIndicesPerPort;
				while (deviceIndex < deviceIndexCount)
				{
					// For a given port, index 0 is offered to all controllers before index 1 is
					// offered to any of them.
					foreach (IControlsIndexedDevice controller in base.Components)
					{
						controller.ProcessDeviceIndexOnPort(
						port, 
						hostedDevices, 
						deviceIndex);
					}

					deviceIndex = deviceIndex + 1;
				}
			}
		}
	}

	/// <summary>
	/// A name is the port's own prefix, then "Secondary" for secondary ports only, then the fixed
	/// suffix given at construction.
	/// </summary>
	internal class PortFunctionNameBuilder
	{
		private readonly string suffix;

		public PortFunctionNameBuilder(
		string suffix)
		{
			this.suffix = suffix;
		}

		public string BuildName(
		MadiPortDriver port)
		{
			string prefix = port.BuildFunctionNamePrefix();
			if (port is PrimaryMadiPortDriver)
			{
				return prefix + this.suffix;
			}
			else if (port is SecondaryMadiPortDriver)
			{
				// Example: with suffix "PortRedundancyEnabledState" and port prefix P, a secondary
				// port gives P + "SecondaryPortRedundancyEnabledState" and a primary port gives P
				// + "PortRedundancyEnabledState".
				return (prefix + "Secondary") + this.suffix;
			}

			// Any MadiPortDriver that is neither primary nor secondary throws instead of getting a
			// name.
			throw new System.NotSupportedException(string.Format("Unsupported port type {0}", port.GetType()));
		}
	}

	internal static class RedundancyEnabledStateFunctions
	{
		private static readonly PortFunctionNameBuilder NameBuilder = new PortFunctionNameBuilder("PortRedundancyEnabledState");

		public static RedundancyEnabledStateFunction Create(
		MadiPortDriver port, 
		int index, 
		int subIndex)
		{
			FunctionId functionId = new FunctionId(NameBuilder.BuildName(port), port.Regularity, index, subIndex);
			// Even host indices give a main function and odd ones a backup, so host index 2 is a
			// main and host index 3 its backup.
			if ((port.IndexOnHost % 2) == 0)
			{
				return new MainRedundancyEnabledStateFunction(functionId, port);
			}
			else
			{
				return new BackupRedundancyEnabledStateFunction(new FunctionId(NameBuilder.BuildName(port), port.Regularity, index, subIndex), port);
			}
		}

		public static void LinkMainAndBackup(
		MadiPortController[] controllers)
		{
			// Expects the array in pairs, each main-function controller directly followed by its
			// backup, so the step of 2 visits 0, 2, 4 and so on and links element i+1 to element
			// i.
			int controllerIndex = 0;
			while (controllerIndex < controllers.Length)
			{
				MainRedundancyEnabledStateFunction mainFunction = controllers[controllerIndex].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
				BackupRedundancyEnabledStateFunction backupFunction = controllers[controllerIndex + 1].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;
				backupFunction.MainFunction = mainFunction;
				controllerIndex = controllerIndex + 2;
			}
		}
	}

	/// <summary>
	/// The LED's sub-index is the pair index plus one, so pair 0 shows as 1, and the LED starts
	/// off.
	/// </summary>
	internal sealed class RedundantPairStatusFunction : OutputOnlyAssignerFunction
	{
		private readonly RedundantMadiPortPairDriver pairDriver;

		public RedundantPairStatusFunction(
		AssignerRegularity regularity, 
		int index, 
		RedundantMadiPortPairDriver pairDriver, 
		string namePrefix = "")
		: base((namePrefix + "CardRedundantPairStatus"), regularity, index, (pairDriver.Index + 1), DisplayAs.Led, LedValueEventArgs.Off)
		{
			this.pairDriver = pairDriver;
			// Subscribing and then updating at once makes the LED show the pair's current state
			// before the first StatusChanged event arrives.
			this.pairDriver.StatusChanged += this.OnPairStatusChanged;
			UpdateDisplays();
		}

		private void OnPairStatusChanged(
		object sender, 
		System.EventArgs e)
		{
			UpdateDisplays();
		}

		private void UpdateDisplays()
		{
			SendToDisplays(this.pairDriver.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}
	}

	internal sealed class SetDeviceAssignerFunction : AssignerFunction
	{
		public const int DefaultDeviceIndex = 0;

		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("SetDeviceAssignerFunction", System.Diagnostics.SourceLevels.Information);

		private readonly IHostsDevices host;

		private readonly DeviceManager deviceManager;

		public SetDeviceAssignerFunction(
		AssignerRegularity regularity, 
		int index, 
		int subIndex, 
		IHostsDevices host, 
		DeviceManager deviceManager)
		: base("SetDevice", regularity, index, subIndex, DisplayAs.Ramp, null, InputValidity.IndexAndDevice, OutputValidity.None, DisplayUnits.Index, LedColourType.Red, true)
		{
			this.host = host;
			this.deviceManager = deviceManager;
		}

		private static int IndexOrDefault(
		int? index)
		{
			// A missing index is treated as device slot 0, the same value as DefaultDeviceIndex.
			if (!index.HasValue)
			{
				return 0;
			}

			return index.Value;
		}

		protected override void Input(
		ValueEventArgs valueEventArgs)
		{
			DevicesSettingsValueEventArgs devicesSettingsArgs = valueEventArgs as DevicesSettingsValueEventArgs;
			// Anything other than DevicesSettingsValueEventArgs, null included, throws here before
			// any setting is applied.
			if (!(valueEventArgs is DevicesSettingsValueEventArgs))
			{
				throw new System.ArgumentException("Unexpected event args type", "valueEventArgs");
			}
			else
			{
				foreach (DeviceSettings deviceSettings in devicesSettingsArgs.DevicesSettings)
				{
					ApplyDeviceSettings(deviceSettings);
				}
			}
		}

		private void ApplyDeviceSettings(
		DeviceSettings deviceSettings)
		{
			// Exceptions are caught per setting, so one failing setting is traced as an error and
			// the remaining settings in the loop are still applied.
			try
			{
				// A classification of None means the slot at the given index should be emptied;
				// any other classification is forced onto the host.
				if (deviceSettings.Classification.Equals(Classification.None))
				{
					ClearDevice(deviceSettings.Index);
				}
				else
				{
					ForceDevice(deviceSettings);
				}
			}
			catch (System.Exception exception)
			{
				Trace.TraceEvent(
				System.Diagnostics.TraceEventType.Error, 
				0, 
				"Error setting device {0}: {1}", 
				deviceSettings, 
				exception);
			}
		}

		private void ForceDevice(
		DeviceSettings deviceSettings)
		{
			// The manager's boolean result only picks the trace text; unlike ClearDevice, no
			// message is sent to the displays.
			if (this.deviceManager.ForceDevice(deviceSettings, this.host.Id))
			{
				int deviceIndex = IndexOrDefault(deviceSettings.Index);
				Trace.TraceEvent(
				System.Diagnostics.TraceEventType.Information, 
				0, 
				"Forced \"{0}\" at {1}.{2}", 
				deviceSettings.Classification, 
				this.host, 
				deviceIndex);
			}
			else
			{
				Trace.TraceEvent(
				System.Diagnostics.TraceEventType.Information, 
				0, 
				"Failed to force \"{0}\" at {1}.{2}", 
				deviceSettings.Classification, 
				this.host, 
				IndexOrDefault(deviceSettings.Index));
			}
		}

		private void ClearDevice(
		int? index)
		{
			ushort deviceIndex = (ushort)IndexOrDefault(index);
			DeviceDriverBase device = this.host.GetDeviceAtIndex(deviceIndex);
			// An empty slot leaves nothing to clear, so it returns with no message and no trace.
			if (device == null)
			{
				return;
			}
			else
			{
				string deviceDescription = string.Format("{0} (\"{1}\")", device.Classification, device.Name);
				string message;
				// Success sends a long status message and an information trace; failure sends a
				// long warning message and a warning trace with the same text.
				if (this.deviceManager.ClearDevice(this.host.Id, deviceIndex, DeviceCollection.RemovalPolicy.Other))
				{
					message = string.Format("Cleared {0} at {1}.{2}", deviceDescription, this.host, deviceIndex);
					SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
					Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, message);
				}
				else
				{
					string warning = string.Format("Failed to clear \"{0}\"", device);
					SendMessage(new WarningMsgEventArgs(warning, MsgAssignerArgs.StatusMessageDuration.Long));
					Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, warning);
				}
			}
		}
	}
}
