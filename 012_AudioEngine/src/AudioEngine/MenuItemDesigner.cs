/*
 * Tracks the firmware version installed on two internal cards, compares it with a required version
 * read once from a text file in the executable's directory, and publishes status and update offers
 * to displays. Version replies (message 67) from the active connection carry two U32 values, one
 * per card. SetCurrentVersion caches each value and turns it into a status line through the
 * matching FirmwareVersionFunction. A FirmwareUpdateFunction for each card runs the programming
 * sequence on a background thread, and PartitionStream.parentUri allows only one such sequence at
 * a time. The card arrays hold only indexes 0 and 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.PacMech;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class MenuItemDesigner
	{
		private const string updatePath = "Firmware051";
		private const string cdfFile = "Firmware051.cdf";
		private const string versionFile = "Firmware051_version.txt";

		private readonly DspConnections dspConnections;
		private readonly UInt32[] currentVersions = new UInt32[2]; // cache of the current (installed) firmware versions, 0 = unloaded
		private readonly FirmwareVersionFunction[] versionFunctions = new FirmwareVersionFunction[2];
		private readonly FirmwareUpdateFunction[] updateFunctions = new FirmwareUpdateFunction[2];
		/// <summary>
		/// Required version from the file, fixed at construction; it is 0 when the file is absent,
		/// unreadable or unparsable, or when file access is disabled.
		/// </summary>
		private readonly UInt32 versionFromFile;

		public MenuItemDesigner(DspConnections dspConnections)
		{
			this.dspConnections = dspConnections;

			// Register each assigner function
			this.versionFunctions[0] = new FirmwareVersionFunction(0);
			this.versionFunctions[1] = new FirmwareVersionFunction(1);

			this.updateFunctions[0] = new FirmwareUpdateFunction(0, this, this.dspConnections);
			this.updateFunctions[1] = new FirmwareUpdateFunction(1, this, this.dspConnections);

			this.versionFromFile = ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, updatePath, versionFile)); // note versionFile is intentional

			// Replies are applied only when they come from the active connection, as
			// HandleFirmwareVersionRespMsg checks.
			this.dspConnections.RegisterNetReceiver(67, this.HandleFirmwareVersionRespMsg);
		}

		private static readonly SeverityTraceSource log = new SeverityTraceSource("Internal051CardFirmwareUpdater", SourceLevels.Information);

		/// <summary>
		/// Resets both cached versions to 0, so each card publishes an empty version list with the
		/// no-current-version status.
		/// </summary>
		public void CloseBookmark()
		{
			this.SetCurrentVersion(0, 0);
			this.SetCurrentVersion(1, 0);
		}

		/// <summary>
		/// cardNum must be 0 or 1; any other value throws IndexOutOfRangeException.
		/// </summary>
		public UInt32 OrderTreeNode(Int32 cardNum) { return this.currentVersions[cardNum]; }

		/// <summary>
		/// Returns the version read from the file; 0 means there is no usable update file.
		/// </summary>
		public UInt32 AllocateEditor
		{
			get { return this.versionFromFile; }
		}
		/// <summary>
		/// Caches the version and picks the status. A current version of 0 means no reply yet.
		/// Otherwise a file version of 0 means no update file, equal versions mean up to date, and
		/// any other difference offers an update: current 5 with file 6 and current 7 with file 6
		/// both enable the button.
		/// </summary>
		private void SetCurrentVersion(Int32 cardNum, UInt32 fwVersion)
		{
			this.currentVersions[cardNum] = fwVersion;

			String deviceName = $"Internal 051 Card {cardNum + 1}";

			if (this.currentVersions[cardNum] == 0)
			{
				// version message missing
				this.versionFunctions[cardNum].SendVersion("", this.currentVersions[cardNum], this.versionFromFile, "Error: No current version", false);
			}
			else
			{
				if (this.versionFromFile == 0)
				{
					// no firmware file present
					this.versionFunctions[cardNum].SendVersion(deviceName, this.currentVersions[cardNum], this.versionFromFile, "Error: Missing update file", false);
				}
				else if (this.currentVersions[cardNum] == this.versionFromFile)
				{
					// firmware versions are equal
					this.versionFunctions[cardNum].SendVersion(deviceName, this.currentVersions[cardNum], this.versionFromFile, "Up to date", false);
				}
				else
				{
					// files versions are different
					this.versionFunctions[cardNum].SendVersion(deviceName, this.currentVersions[cardNum], this.versionFromFile,
						"Press and hold button to start update (refer to install notes)", true);
				}
			}

		}


		private void HandleFirmwareVersionRespMsg(NetMessage netMessage)
		{
			if (this.dspConnections.MessageSourceIsActiveConnection(netMessage.Connection))
			{
				// The first U32 belongs to card 0 and the second to card 1; replies from a dormant
				// connection are dropped without being read.
				this.SetCurrentVersion(0, netMessage.ReadU32());
				this.SetCurrentVersion(1, netMessage.ReadU32());
			}
		}

		private static UInt32 ReadRequiredVersion(String filename)
		{
			UInt32 versionFromFile = 0;
			// When AccessUpdateFiles is false, the file is never opened and the result stays 0.
			if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
			{
				try
				{
					// The file has a header line with the decimal version on line two; anything
					// after line two is ignored.
					using (StreamReader reader = new StreamReader(filename))
					{
						// Skip header
						reader.ReadLine();
						// Read version number
						String version = reader.ReadLine();
						if (version != null)
						{
							// Parse throws on an empty or non-numeric line, a negative value, or a
							// value above UInt32.MaxValue; the catch below turns every such case
							// into 0.
							versionFromFile = UInt32.Parse(version);
						}
					}
				}
				catch (Exception exception)
				{
					// Each failure is logged and swallowed, so this method does not throw for file
					// or parse errors.
					log.TraceEvent(TraceEventType.Error, 0, $"ReadRequiredVersion: file '{filename}' failed with '{exception.Message}'");
				}
			}

			return versionFromFile;
		}

		#region Nested type: FirmwareVersionFunction

		private class FirmwareVersionFunction : AssignerFunction
		{
			/// <summary>
			/// One instance exists per card, and the card index is passed as the fourth base
			/// argument.
			/// </summary>
			public FirmwareVersionFunction(Int32 connectorNum) 
				: base("Internal051CardFirmwareVersionData", AssignerRegularity.Static, 0, connectorNum, DisplayAs.Internal051CardFirmwareVersion, null, InputValidity.DataAndMessages, OutputValidity.Data)
			{
			}

			internal void SendVersion(String deviceName, UInt32 currentFirmwareVersion, UInt32 requiredFirmwareVersion, String errorMessage,
				Boolean firmwareUpdateAvailable)
			{
				String versionNumberString = requiredFirmwareVersion.ToString(CultureInfo.InvariantCulture);
				// A required version of 0 is shown as an empty string instead of "0".
				if (requiredFirmwareVersion == 0)
				{
					versionNumberString = "";
				}

				VersionListValueEventArgs versionList;
				String currentVersion = currentFirmwareVersion.ToString(CultureInfo.InvariantCulture);
				// With no current version the list is sent empty, so the device name and message
				// passed in are not shown in that case.
				if (currentFirmwareVersion > 0)
				{
					versionList = new VersionListValueEventArgs(new[] {
						new VersionData(deviceName,
							currentVersion,
							versionNumberString,
							errorMessage,
							firmwareUpdateAvailable,
							"Update",
							0, 0, 0)
					});
				}
				else
				{
					versionList = new VersionListValueEventArgs();
				}

				this.SendToDisplays(versionList);
			}

			/// <summary>Method invoked when data received from a user control.</summary>
			/// <param name="e">Value and indication were sent by the control</param>
			protected override void Input(ValueEventArgs e)
			{
				// not used
			}
		}

		#endregion // FirmwareVersionFunction

		#region Nested type: FirmwareUpdateFunction

		private class FirmwareUpdateFunction : AssignerFunction
		{
			private readonly MenuItemDesigner manager;
			private readonly Int32 cardNum;
			private readonly DspConnections dspConnections;

			/// <summary>
			/// Input carries no data, so any input event counts as an update request for this card.
			/// </summary>
			public FirmwareUpdateFunction(Int32 cardNum, MenuItemDesigner manager, DspConnections dspConnections) 
				: base("Internal051CardFirmwareUpdate", AssignerRegularity.Static, 0, cardNum, DisplayAs.Internal051CardFirmwareUpdate, null, InputValidity.NoData, OutputValidity.Data)
			{
				this.manager = manager;
				this.cardNum = cardNum;
				this.dspConnections = dspConnections;
			}

			protected override void Input(ValueEventArgs e)
			{
				MenuItemDesigner.log.TraceEvent(TraceEventType.Information, 0, $"User requested internal 051 card {this.cardNum} firmware update.");
				// update the firmware on a background thread
				// Make sure there is no update in progress!
				if (Interlocked.CompareExchange(ref PartitionStream.parentUri, 1, 0) == 0)
				{
					// a carefully crafted thread...
					Thread updateThread = new Thread(this.UpdateFirmware) { IsBackground = true, Name = $"Internal 051 Card {this.cardNum} Firmware Update" };
					// The flag was swapped from 0 to 1 just above, and only UpdateFirmware's
					// finally block decrements it, so the flag stays taken until the thread ends.
					updateThread.Start();
					// The thread is registered with ThreadManager after Start; on entry, the
					// thread also calls ThreadManager.Add with a null name.
					ThreadManager.Add(updateThread);
				}
				else
				{
					// could happen is a user attempts to do multiple updates concurrently
					MenuItemDesigner.log.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
				}
			}

			/// <summary>
			/// Runs the whole update on the worker thread: progress 0, disconnect, cable lookup,
			/// progress 50, programming, then a final popup with processing set to false. Any
			/// exception ends in a failure popup, and the finally block repeats DisconnectPage with
			/// both card flags false and releases the update flag.
			/// </summary>
			private void UpdateFirmware(Object unused)
			{
				try
				{
					ThreadManager.Add((String)null);
					this.SendProgress(true, $"Starting firmware update of internal 051 card {this.cardNum + 1}", 0);

					// ensure no connections are open while updating firmware
					DiskTree.DisconnectPage(this.dspConnections.ActiveConnection, this.cardNum == 0, this.cardNum == 1);
					// A fixed 4-second pause follows the disconnect, before the cable is probed;
					// DetermineCableName then waits another 5 seconds.
					Thread.Sleep(4000);

					// work out serial number of the USB blaster
					String cableNum = DetermineCableName();

					// now do the update
					UInt32 oldVersion = this.manager.OrderTreeNode(this.cardNum);
					// oldVersion is only logged; the update itself does not compare versions.
					MenuItemDesigner.log.TraceEvent(TraceEventType.Information, 0,
						$"Writing new internal 051 card firmware to card={this.cardNum}: current version={oldVersion}, required version={this.manager.AllocateEditor}");

					// send progress update
					this.SendProgress(true, $"Updating firmware of internal 051 card {this.cardNum + 1}", 50);

					// do the firmware update
					Boolean result = DiskTree.LoadMenu(cableNum, Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, updatePath, cdfFile));

					// send success/failure message 
					if (result)
					{
						MenuItemDesigner.log.TraceEvent(TraceEventType.Information, 0, $"Update of internal 051 card {this.cardNum} firmware finished.");
						this.SendProgress(false, $"Firmware update of internal 051 card {this.cardNum + 1} finished", 100);
					}
					else
					{
						MenuItemDesigner.log.TraceEvent(TraceEventType.Error, 0, $"Update of internal 051 card {this.cardNum} firmware failed.");
						// Failure popups pass no progress argument, so they use the default of 0.
						this.SendProgress(false, $"Firmware update of internal 051 card {this.cardNum + 1} failed - programming error");
					}

				}
				catch (CableException exception)
				{
					// CableException comes from DetermineCableName and gets the cable-not-found
					// text; every other exception goes to the general handler below.
					MenuItemDesigner.log.TraceEvent(TraceEventType.Error, 0, $"Update of internal 051 card {this.cardNum} firmware failed with: {exception.Message}");
					this.SendProgress(false, $"Firmware update of internal 051 card {this.cardNum + 1} failed - cable not found");
				}
				catch (Exception exception)
				{
					MenuItemDesigner.log.TraceEvent(TraceEventType.Error, 0, $"Update of internal 051 card {this.cardNum} firmware failed with: {exception.Message}");
					this.SendProgress(false, $"Firmware update of internal 051 card {this.cardNum + 1} failed");
				}
				finally
				{
					// Runs on success and on every failure path, so the card flags are cleared and
					// a later update request can take the flag.
					DiskTree.DisconnectPage(this.dspConnections.ActiveConnection, false, false);
					Interlocked.Decrement(ref PartitionStream.parentUri);
				}
			}

			private void SendProgress(Boolean processing, String message, Int32 progress = 0)
			{
				this.SendToDisplays(new ProgressPopupValueEventArgs(processing, message, progress));
			}

			/// <summary>
			/// Reads the cable map, waits, logs every cable and device, then returns the name of
			/// the last cable in enumeration order whose device list is empty. For A with one
			/// device, B empty and C empty, it returns C. If no list is empty, it throws
			/// CableException.
			/// </summary>
			private static String DetermineCableName()
			{
				Dictionary<String, List<String>> cables;
				// determine how many USB blasters are currently connected 
				if (!DiskTree.UncheckStream(out cables))
				{
					throw new CableException("Could not read USB Blaster info.");
				}
				// must wait a small while (to ensure that the FPGA config device is not already in use)
				Thread.Sleep(5000); // must wait here, since we can't seem to get a response to the ReadCable call

				// print debugging details
				MenuItemDesigner.log.TraceEvent(TraceEventType.Verbose, 0, $"DetermineCableName Read {cables.Count} devices:");
				foreach (KeyValuePair<String, List<String>> kv in cables)
				{
					MenuItemDesigner.log.TraceEvent(TraceEventType.Verbose, 0, $" Cable {kv.Key} has {kv.Value.Count} devices:");
					foreach (String deviceName in kv.Value)
					{
						MenuItemDesigner.log.TraceEvent(TraceEventType.Verbose, 0, $"  Device: {deviceName}");
					}
				}

				// ok, so the FPGA updater does not understand multiple cables (yet - under development)
				// instead, we need to discover the chain winthin the first cable

				// find cables that report no devices
				List<KeyValuePair<String, List<String>>> cablesWithDevices = cables.Where(kv => kv.Value.Count == 0).ToList();

				if (cablesWithDevices.Count > 0)
				{
					return cablesWithDevices.Last().Key;
				}

				throw new CableException("Found 0 cables with no devices.");
			}
		}

		#endregion // FirmwareUpdateFunction
	}
}
