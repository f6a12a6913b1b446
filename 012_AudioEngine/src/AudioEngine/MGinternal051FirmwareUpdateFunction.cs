/*
 * Provides two display functions per card for the 051 firmware updater service: one shows the
 * card's current and required versions, and the other runs an update when the user writes to it.
 * An update request claims a shared static flag, so only one update for either card runs at a
 * time. The work then runs on a background thread. That thread selects the card over the active
 * DSP connection, picks a free USB Blaster cable and programs the firmware file from the
 * executable's firmware directory, reporting progress in a popup. In its finally block it
 * deselects both cards and releases the flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

using System.IO;
using System.Linq;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.AudioEngineLib.UsbBlaster;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class Internal051CardFirmwareVersion : AssignerFunction
	{
		public Internal051CardFirmwareVersion(int index)
			: base("Internal051CardFirmwareVersionData", AssignerRegularity.OnceOnly, 0, index, DisplayAs.LimitedTextMultiLine, null, InputValidity.ReadWrite, OutputValidity.ReadOnly, DisplayUnits.Undefined, LedColourType.LedOff, true)
		{
		}

		internal void SendToDisplays(string name, uint currentVersion, uint requiredVersion, string message, bool flashIcon)
		{
			// A required version of 0 is shown as an empty field, and a current version of 0
			// replaces the row with an empty list. For example, current 7 with required 0 sends
			// one row with versions "7" and "".
			string requiredVersionStr = requiredVersion.ToString(CultureInfo.InvariantCulture);

			if (requiredVersion == 0)
				requiredVersionStr = "";

			VersionListValueEventArgs e;

			string currentVersionStr = currentVersion.ToString(CultureInfo.InvariantCulture);

			if (currentVersion > 0)
			{
				e = new VersionListValueEventArgs(
					new[]
					{
						new VersionData(name, currentVersionStr, requiredVersionStr, message, flashIcon, 0, 0, 0)
					});
			}
			else
			{
				e = new VersionListValueEventArgs();
			}

			SendToDisplays(e);
		}

		/// <summary>
		/// Writes are ignored; this function only sends to displays.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}
	}

	internal class Internal051CardFirmwareUpdate : AssignerFunction
	{
		private readonly Internal051CardFirmwareUpdaterService service;
		private readonly int cardNumber;
		private readonly DspConnections dspConnections;

		public Internal051CardFirmwareUpdate(int index, Internal051CardFirmwareUpdaterService service, DspConnections dspConnections)
			: base("Internal051CardFirmwareUpdate", AssignerRegularity.OnceOnly, 0, index, DisplayAs.ProgressPopup, null, InputValidity.WriteOnly, OutputValidity.ReadOnly, DisplayUnits.Undefined, LedColourType.LedOff, true)
		{
			this.service = service;
			cardNumber = index;
			this.dspConnections = dspConnections;
		}

		protected override void Input(ValueEventArgs e)
		{
			Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
				TraceEventType.Information,
				0,
				string.Format(
					"User requested internal 051 card {0} firmware update.",
					cardNumber));

			// Atomically sets the flag from 0 to 1. If it was already 1, an update for either card
			// is running and this request is only logged. The flag returns to 0 only in the task's
			// finally block.
			if (Interlocked.CompareExchange(ref FirmwareUpdateState.UpdateInProgress, 1, 0) == 0)
			{
				// A background thread does not keep the process alive if it exits during an
				// update.
				Thread updateThread = new Thread(FirmareUpdateTask)
				{
					IsBackground = true,
					Name = string.Format("Internal 051 Card {0} Firmware Update", cardNumber),
				};
				updateThread.Start();

				ThreadManager.Add(updateThread);
			}
			else
			{
				Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
					TraceEventType.Warning,
					0,
					"Ignoring request as another update is in progress.");
			}
		}

		private void FirmareUpdateTask(object limit)
		{
			try
			{
				ThreadManager.Add();

				ConfiguratePopup(
					true,
					string.Format("Starting firmware update of internal 051 card {0}",
					cardNumber + 1),
					0);

				// Selects only this card: card 0 passes true, false and card 1 passes false, true.
				UsbBlasterUtil.SelectCards(dspConnections.ActiveConnection, cardNumber == 0, cardNumber == 1);

				// Together with the 5 s wait inside DetermineCableName, the popup stays at 0% for
				// at least 9 s before programming starts.
				Thread.Sleep(4000);

				string cableName = DetermineCableName();
				uint version = service.GetFirmwareVersion(cardNumber);
				Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
					TraceEventType.Information,
					0,
					string.Format(
						"Writing new internal 051 card firmware to card={0}: current version={1}, required version={2}",
						cardNumber, version, service.RequiredVersion));

				ConfiguratePopup(
					true,
					string.Format("Updating firmware of internal 051 card {0}",
					cardNumber + 1),
					50);

				// A false result is reported as a programming error at 0% progress, separate from
				// the cable and general failures handled below.
				if (UsbBlasterUtil.UpdateFirmware(
					cableName,
					Path.Combine(ProcessUtil.ExecutableDirectory, Internal051CardFirmwareUpdaterService.Firmware051Directory, Internal051CardFirmwareUpdaterService.update051FileName)))
				{
					Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
						TraceEventType.Information,
						0,
						string.Format(
							"Update of internal 051 card {0} firmware finished.",
							cardNumber));
					ConfiguratePopup(
						false,
						string.Format("Firmware update of internal 051 card {0} finished",
						cardNumber + 1),
						100);
				}
				else
				{
					Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
						TraceEventType.Error,
						0,
						string.Format(
							"Update of internal 051 card {0} firmware failed.",
							cardNumber));
					ConfiguratePopup(
						false,
						string.Format("Firmware update of internal 051 card {0} failed - programming error",
						cardNumber + 1),
						0);
				}
			}
			catch (CableException e)
			{
				// Raised by DetermineCableName when the cable list cannot be read or when every
				// cable has devices. This catch must precede the general Exception catch for C# to
				// compile.
				Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
					TraceEventType.Error,
					0,
					string.Format(
						"Update of internal 051 card {0} firmware failed with: {1}",
						cardNumber,
						e.Message));
				ConfiguratePopup(
					false,
					string.Format("Firmware update of internal 051 card {0} failed - cable not found",
					cardNumber + 1),
					0);
			}
			catch (Exception e)
			{
				Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
					TraceEventType.Error,
					0,
					string.Format(
						"Update of internal 051 card {0} firmware failed with: {1}",
						cardNumber,
						e.Message));
				ConfiguratePopup(
					false,
					string.Format("Firmware update of internal 051 card {0} failed",
					cardNumber + 1),
					0);
			}
			finally
			{
				// Runs after success and after each caught failure, so neither card stays selected
				// and a later request can claim the flag.
				UsbBlasterUtil.SelectCards(dspConnections.ActiveConnection, false, false);

				Interlocked.Decrement(ref FirmwareUpdateState.UpdateInProgress);
			}
		}

		/// <summary>
		/// The first argument goes to the popup as flashIcon; it is true while work is ongoing and
		/// false on the final finished or failed message.
		/// </summary>
		private void ConfiguratePopup(bool flashIcon, string messageText, int progress)
		{
			SendToDisplays(new ProgressPopupValueEventArgs(
				flashIcon,
				messageText,
				progress));
		}

		/// <summary>
		/// Returns a cable name or throws CableException; it never returns a fallback value on
		/// failure.
		/// </summary>
		private static string DetermineCableName()
		{
			Dictionary<string, List<string>> cables;
			if (!UsbBlasterUtil.DownloadCables(out cables))
				throw new CableException("Could not read USB Blaster info.");

			Thread.Sleep(5000);

			// Find a cable not in use.
			Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
				TraceEventType.Verbose,
				0,
				string.Format("DetermineCableName Read {0} devices:", cables.Count));

			// Every cable and its devices are logged at Verbose level before one is chosen.
			foreach (KeyValuePair<string, List<string>> idx in cables)
			{
				Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					string.Format(" Cable {0} has {1} devices:", idx.Key, idx.Value.Count));

				foreach (string device in idx.Value)
				{
					Internal051CardFirmwareUpdaterService.TraceSource.TraceEvent(
						TraceEventType.Verbose,
						0,
						"  Device: " + device);
				}
			}

			// For example, with cable A having one device and cables B and C having none, B and C
			// qualify, and C is returned as the last in the dictionary's enumeration order.
			List<KeyValuePair<string, List<string>>> availableCables =
				cables.Where(cable => cable.Value.Count == 0).ToList();

			// Use the last cable with no devices.
			if (availableCables.Count > 0)
				return availableCables.Last().Key;

			throw new CableException("Found 0 cables with no devices.");
		}
	}
}
