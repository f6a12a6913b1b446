/*
 * Tracks, for each IODriver element, whether a Blacklight device has been seen and which port mode
 * is configured, and posts a Status Bar warning when a device that was seen stops reporting.
 * Initialise must run first: it reads whether the chassis offers the additional ports and hooks
 * the device status event and the controller's end-of-init event. Port modes arrive only after
 * global controller init finishes, when one assigner control per element is bound to the
 * "ConfiguredBlacklightPortMode" function. The stored modes are read and written under syncObject,
 * and the warning text uses the stored mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace LiveAudioServer
{
	/// <summary>
	/// Monitors connection of Blacklight devices via primary IODriver. Updates Status Bar to alert user to loss of device.
	/// </summary>
	static class BlacklightDeviceDisconnectionMonitor
	{
		/// <summary>
		/// Stays false unless Initialise finds IODriver element 2 available on a known chassis;
		/// while false, status events for elements above 1 are ignored.
		/// </summary>
		private static bool additionalPortsAvailable;
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BlacklightDeviceDisconnectionMonitor", System.Diagnostics.SourceLevels.Information);
		/// <summary>
		/// One entry per IODriver regular, each starting at the default mode until its display
		/// event arrives; the warning reads it to choose the hardware name.
		/// </summary>
		private static readonly Dictionary<int, BlacklightPortMode> blacklightPortModes = AssignerRegularityHelper.AllRegulars
			(AssignerRegularity.IODriver).ToDictionary(c => c, c => default(BlacklightPortMode));
		private static readonly object syncObject = new object();
		/// <summary>
		/// Each element starts false, so a zero-version status before any device was seen posts no
		/// warning.
		/// </summary>
		private static readonly Dictionary<int, bool> deviceConnected = AssignerRegularityHelper.AllRegulars(AssignerRegularity.IODriver)
			.ToDictionary(c => c, c => false);

		/// <summary>
		/// On an unknown chassis the assert fails and additionalPortsAvailable keeps its false
		/// value, but both events are still hooked.
		/// </summary>
		public static void Initialise()
		{
			Model model = Singleton<SystemModel>.Instance.CurrentModel;
			if (model != Model.UnknownChassis)
				additionalPortsAvailable = Singleton<SystemCapabilitiesManager>.Instance.GetLiveIoAvailability(model).GetAvailability(AssignerRegularity.IODriver, 2);
			else
				PriroraAssert.Fail("SystemModel unknown during initialisation of BlacklightDeviceDisconnectionMonitor.");
			GlobalBlacklightController.FinishGlobalBlacklightControllerInit += OnFinishGlobalBlacklightControllerInit;
			AudioEngine.Instance.BlacklightStatusPushHandler.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
		}

		/// <summary>
		/// Called by GlobalBlacklightController when global initialisation is complete.
		/// Hook events for monitoring Blacklight ports.
		/// </summary>
		private static void OnFinishGlobalBlacklightControllerInit(object sender, EventArgs e)
		{
			// Unhooking first means the per-element controls are created and assigned only once,
			// even if the event is raised again.
			GlobalBlacklightController.FinishGlobalBlacklightControllerInit -= OnFinishGlobalBlacklightControllerInit;
			foreach (int element in AssignerRegularityHelper.AllRegulars(AssignerRegularity.IODriver))
			{
				AutoEventAssignerControl controls = new AutoEventAssignerControl("ConfiguredBlacklightPortMode", AssignerRegularity.IODriver, element, 0);
				// The lambda captures the foreach variable, which C# scopes per iteration, so each
				// handler reports its own element index.
				controls.DisplayChanged += (displaySender, args) => OnPortModeDisplayChanged(args, element);
				Assigner.TheAssigner.AssignById(controls, new NetworkFunctionId("ConfiguredBlacklightPortMode", AssignerRegularity.IODriver, element, 0, AssignerFunctionLocation.Nmi));
			}
		}

		/// <summary>
		/// Handler for BlacklightPortModeDisplayChangedEvents. Updates the member variable BlacklightPortModes
		/// </summary>
		private static void OnPortModeDisplayChanged(ValueEventArgs args, int elementIndex)
		{
			// Args of any other type are logged as a warning and the stored mode stays unchanged.
			EnumValueEventArgs<BlacklightPortMode> modeStatus = args as EnumValueEventArgs<BlacklightPortMode>;
			if (modeStatus != null)
				lock (syncObject)
					blacklightPortModes[elementIndex] = modeStatus.EnumValue;
			else
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, string.Format("BlacklightPortModeDisplayChangedEventHandler expected args of type EnumValueEventArgs<BlacklightPortMode>, instead received {0}.", args.GetType()));
		}

		/// <summary>
		/// Handler for BlacklightDeviceStatusChanged events.
		/// Checks for active device to become inactive, and displays loss of connection warning in Status Bar.
		/// </summary>
		private static void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs blacklightDeviceStatusEventArgs)
		{
			PriroraAssert.Assert(blacklightDeviceStatusEventArgs != null, "blacklightDeviceStatusEventArgs is null.");
			PriroraAssert.Assert(Enum.IsDefined(typeof(BlacklightDeviceStatusEventSource), blacklightDeviceStatusEventArgs.EventSource), string.Format("eventSource {0} is not defined.", blacklightDeviceStatusEventArgs.EventSource));
			PriroraAssert.Assert(blacklightDeviceStatusEventArgs.EventSource != BlacklightDeviceStatusEventSource.Unknown, "eventSource is Unknown.");
			PriroraAssert.Assert(blacklightDeviceStatusEventArgs.BlacklightDeviceStatus != null, "blacklightDeviceStatusEventArgs.BlacklightDeviceStatus is null.");

			// Disconnected-sourced events are ignored; loss is detected only from statuses
			// carrying a zero LowerVer.
			if (blacklightDeviceStatusEventArgs.EventSource == BlacklightDeviceStatusEventSource.Disconnected)
				return;

			BlacklightDeviceStatus eventStatusForAssignableDevice = blacklightDeviceStatusEventArgs.BlacklightDeviceStatus;
			int elementIndexForAssignableDevice = AssignerRegularityHelper.ToRegular(AssignerRegularity.IODriver, eventStatusForAssignableDevice.BlacklightPortIndex);
			// For example, a status for element 2 on a chassis without additional ports returns
			// here and never touches the dictionaries.
			if (elementIndexForAssignableDevice > 1 && !additionalPortsAvailable)
				return;

			// A LowerVer above zero counts as a connected device; for example, statuses with 3
			// then 0 give one warning, and a further 0 gives none because the flag is now false.
			if (eventStatusForAssignableDevice.LowerVer > 0)
				deviceConnected[elementIndexForAssignableDevice] = true;
			else if (deviceConnected[elementIndexForAssignableDevice])
			{
				deviceConnected[elementIndexForAssignableDevice] = false;
				string hwNameForAssignableDevice;
				// The X mode names the device "X-Light"; every other mode, including the default,
				// names it "BLII".
				lock (syncObject)
					hwNameForAssignableDevice = blacklightPortModes[elementIndexForAssignableDevice] == BlacklightPortMode.X ? "X-Light" : "BLII";

				// Display message.
				StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("{0} Port {1} connection lost.", hwNameForAssignableDevice, elementIndexForAssignableDevice), MsgAssignerArgs.StatusMessageDuration.Long));
			}   // else: there was no Blacklight device connected already; there is no need for further action
		}
	}
}
