/*
 * Compares the card's firmware version with a required version and runs firmware updates. At
 * construction it reads the required version from the second line of a text file beside the
 * executable. It also creates a version display entry and an update menu entry. Setting SortStream
 * pushes the device and required versions, with a status line, to the displays. An update request
 * starts RunUpdate on a background task, which takes a static lock and calls
 * FirmwareUpdater.UpdateFirmware. That hands the firmware file to the card manager's
 * GenerateProject and relays its progress back as popup percentages. After a successful update the
 * device version is queried again and stored through SortStream.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	/// <summary>
	/// Class to represent the Sync Card firmware version display and upgrade
	/// </summary>
	sealed class DirectoryInvokerDatabaseEditor
	{
		/// <summary>
		/// Both paths are relative and are combined with the executable directory before use.
		/// </summary>
		const string VersionFile = "SyncCardFirmware\\Firmware022Version.txt";
		const string FirmwareFile = "SyncCardFirmware\\Firmware022.bin";

		static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);

		readonly VersionDisplayFunction versionDisplay;
		readonly ushort requiredVersion;
		/// <summary>
		/// Stays 0 until SortStream is first set.
		/// </summary>
		ushort deviceVersion;

		public DirectoryInvokerDatabaseEditor()
		{
			// Becomes 0 when the file cannot be read or parsed.
			requiredVersion = DisconnectStub(VersionFile);

			versionDisplay = new VersionDisplayFunction();
			// ReSharper disable once ObjectCreationAsStatement
			new UpdateMenuFunction(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFile), this);
		}

		public ushort SortStream
		{
			get => deviceVersion;
			set
			{
				deviceVersion = value;
				// Only exact equality counts as up to date, so an older or a newer device version
				// offers an update. For example, device 21 against required 22 shows the button
				// prompt with the update flag true.
				if (deviceVersion == requiredVersion)
				{
					versionDisplay.SetVersion(deviceVersion, requiredVersion, "Up to date", false);
				}
				else
				{
					versionDisplay.SetVersion(deviceVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
				}
			}
		}

		static ushort DisconnectStub(string versionFile)
		{
			// Stays 0 when the file has fewer than two lines or when opening or parsing throws.
			// Such failures are traced rather than propagated.
			ushort result = 0;

			string filename = Path.Combine(ProcessUtil.ExecutableDirectory, versionFile);
			try
			{
				using (StreamReader sr = new StreamReader(filename))
				{
					// The first line is skipped, and only the second is parsed. ushort.Parse
					// throws on text that is not a number or on a value above 65535; the catch
					// below handles it.
					sr.ReadLine();
					string line2 = sr.ReadLine();
					if (line2 != null)
					{
						result = ushort.Parse(line2);
					}
				}
			}
			catch (Exception e)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", filename, e.Message);
			}
			return result;
		}

		/// <summary>
		/// Public entries used to display the firmware version
		/// </summary>
		sealed class VersionDisplayFunction : AssignerFunction
		{
			public VersionDisplayFunction()
				: base("SyncCardFirmwareVersionData", AssignerRegularity.Persistent, 0, 0, DisplayAs.VersionList, null, InputValidity.LogicalMask, OutputValidity.LogicalMask, DisplayUnits.Number, LedColourType.Yellow, true)
			{
			}

			public void SetVersion(ushort deviceVersion, ushort requiredVersion, string status, bool updateAvailable)
			{
				// A zero version is shown as blank rather than "0", so an unknown version appears
				// empty.
				string strDeviceVersion = deviceVersion == 0 ? string.Empty : deviceVersion.ToString(CultureInfo.InvariantCulture);
				string strRequiredVersion = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);

				// The row label depends on the product-family option.
				string strDesc = Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main";
				VersionListValueEventArgs args = new VersionListValueEventArgs(new VersionData[] { new VersionData(strDesc, strDeviceVersion, strRequiredVersion, status, updateAvailable, 0, 0, 0) });
				SendToDisplays(args);
			}

			protected override void Input(ValueEventArgs e)
			{
				//Ignored
			}
		}

		/// <summary>
		/// Public entries used to support the main menu options
		/// </summary>
		sealed class UpdateMenuFunction : AssignerFunction
		{
			readonly string firmwareFile;
			readonly DirectoryInvokerDatabaseEditor owner;

			public UpdateMenuFunction(string firmwareFile, DirectoryInvokerDatabaseEditor owner)
				: base("SyncCardFirmwareUpdate", AssignerRegularity.Persistent, 0, 0, DisplayAs.ProgressPopup, null, InputValidity.LogicalOrAnalog, OutputValidity.LogicalMask, DisplayUnits.Number, LedColourType.Yellow, true)
			{
				this.firmwareFile = firmwareFile;
				this.owner = owner;
			}

			/// <summary>
			/// The lock is static, so updates run one at a time across all instances; a second
			/// request waits inside its own task.
			/// </summary>
			static readonly object updateLock = new object();

			void ShowProgress(bool show, string message, int percent)
			{
				SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
			}

			/// <summary>
			/// This handler is static and finds its menu through Caller, which FirmwareUpdater sets
			/// to the menu passed to UpdateFirmware.
			/// </summary>
			static void OnProgress(object sender, UpdateProgressEventArgs e)
			{
				((UpdateMenuFunction)e.Caller).ShowProgress(true, "Updating...", e.ProgressPercent);
			}

			protected override void Input(ValueEventArgs e)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "User requested update of Sync Card firmware. Current version {0} Required version {1}", owner.SortStream, owner.requiredVersion);
				// Runs on the thread pool so the input call returns while the long update
				// continues.
				Task.Run(new Action(RunUpdateTask));
			}

			static void RunUpdate(UpdateMenuFunction menu)
			{
				try
				{
					ThreadManager.AddAndSetDebugName("RunUpdateTask");
					lock (updateLock)
					{
						trace.TraceEvent(TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");
						menu.ShowProgress(true, "Update Sync Card firmware...", 0);
						FirmwareUpdater state = new FirmwareUpdater();
						bool success = state.UpdateFirmware(menu, OnProgress, menu.firmwareFile);
						if (success)
						{
							trace.TraceEvent(TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
							menu.ShowProgress(false, "Update of Sync Card firmware successful", 100);
							try
							{
								// The setter refreshes the version display with the newly reported
								// version. If the query throws, only a trace is written, and the
								// popup stays closed with the success message.
								menu.owner.SortStream = Singleton<SyncCardManager>.Instance.HideEmulator.EnableDeployment();
							}
							catch (Exception e)
							{
								trace.TraceEvent(TraceEventType.Error, 0, $"RunUpdateTask: Failed to request firmware version after update: {e}");
							}
						}
						else
						{
							trace.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
							menu.ShowProgress(false, "Update of Sync Card firmware failed", 0);
						}
					}
				}
				catch (Exception e)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", e);
					menu.ShowProgress(false, "Update of Sync Card firmware failed", 0);
					// Rethrows only when configured to end the process; otherwise the exception is
					// dropped after the failure popup.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
				finally
				{
					// Runs on success, failure and rethrow alike.
					ThreadManager.ClearDebugName();
				}
			}

			void RunUpdateTask()
			{
				RunUpdate(this);
			}
		}

		/// <summary>
		/// Carries the menu object and the percentage from FirmwareUpdater to OnProgress.
		/// </summary>
		class UpdateProgressEventArgs : EventArgs
		{
			object caller;
			int progressPercent;

			public UpdateProgressEventArgs()
			{
			}

			public object Caller
			{
				get
				{
					return caller;
				}

				set
				{
					caller = value;
				}
			}

			public int ProgressPercent
			{
				get
				{
					return progressPercent;
				}

				set
				{
					progressPercent = value;
				}
			}
		}

		sealed class FirmwareUpdater
		{
			event EventHandler<UpdateProgressEventArgs> Progress;

			object caller;

			public FirmwareUpdater()
			{
			}

			public bool UpdateFirmware(object caller, EventHandler<UpdateProgressEventArgs> progressHandler, string firmwareFile)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "SyncCardManager: Sync card firmware update requested using file \"{0}\"", firmwareFile);
				bool result = false;
				// The caller and handler apply only for this call: both are removed after
				// GenerateProject returns, so later progress events reach no one.
				this.caller = caller;
				Progress += progressHandler;
				PartitionFactoryDatabaseEditor hideEmulator = Singleton<SyncCardManager>.Instance.HideEmulator;
				if (hideEmulator != null)
				{
					// The return value of GenerateProject becomes the result; with no card manager
					// the result stays false.
					result = hideEmulator.GenerateProject(firmwareFile, OnFirmwareProgress);
				}
				else
				{
					trace.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
				}

				Progress -= progressHandler;
				this.caller = null;
				return result;
			}

			void OnFirmwareProgress(object sender, PartitionFactoryDatabaseEditor.DirectoryInfoDatabaseEditor e)
			{
				// Each card progress event is re-raised with the stored caller attached, and its
				// percentage is copied unchanged.
				Progress?.Invoke(this, new UpdateProgressEventArgs {Caller = caller, ProgressPercent = e.ProgressPercent});
			}
		}
	}
}
