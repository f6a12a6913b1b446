/*
 * Reads the required main firmware version from a text file beside the executable and shows the
 * card's current version on displays through a version function, offering an update only when the
 * two differ. When the update function receives display input, it starts a background task that
 * takes a static lock and passes the firmware file to the card's ConnectFunction. The task
 * forwards each progress percentage to a progress popup. On success it reads the version back from
 * the card and assigns it to ChangeVector, which refreshes the displayed status. The updater
 * attaches its progress handler only around a single update call.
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
	//-----------------------------------------------------------------------------
	internal sealed class ImageDictionaryActivityQueue
	{
		/// <summary>
		/// Both relative paths are combined with ProcessUtil.ExecutableDirectory before use.
		/// </summary>
		private const string VersionFileName = @"SyncCardFirmware\Firmware022Version.txt";
		private const string FirmwareFileName = @"SyncCardFirmware\Firmware022.bin";
		private readonly FirmwareVersionFunction versionFunction;
		private readonly ushort requiredVersion;
		/// <summary>
		/// Stays 0 until ChangeVector is first set, and SendVersion displays 0 as blank.
		/// </summary>
		private ushort currentVersion;
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);

		//-----------------------------------------------------------------------------
		public ImageDictionaryActivityQueue()
		{
			// A missing or unreadable file does not throw here, because ReadRequiredVersion
			// returns 0 instead.
			requiredVersion = ReadRequiredVersion(VersionFileName);
			versionFunction = new FirmwareVersionFunction();
			// The function is not stored in a field; it reaches this object through the owner
			// reference it is given.
			FirmwareUpdateFunction updateFunction = new FirmwareUpdateFunction(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName), this);
		}

		//-----------------------------------------------------------------------------
		public ushort ChangeVector
		{
			get => currentVersion;
			// Every assignment republishes the status, including an assignment of the same value.
			// An update is offered whenever the value differs from the required one, in either
			// direction: with 22 required, both 21 and 23 allow an update. If the version file
			// failed, the required version is 0, so any nonzero version also allows one.
			set
			{
				currentVersion = value;
				if (currentVersion == requiredVersion)
				{
					versionFunction.SendVersion(currentVersion, requiredVersion, "Up to date", false); // not allow update
				}
				else
				{
					versionFunction.SendVersion(currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
				}
			}
		}

		//-----------------------------------------------------------------------------
		private static ushort ReadRequiredVersion(string versionFile)
		{
			// Remains 0 if the file is missing, has fewer than two lines, or its second line does
			// not parse.
			ushort result = 0;
			string filename = Path.Combine(ProcessUtil.ExecutableDirectory, versionFile);

			try
			{
				using (StreamReader streamReader = new StreamReader(filename))
				{
					// The first line is skipped, and only the second line holds the number; for
					// example, a second line of "22" gives 22.
					streamReader.ReadLine();

					string line = streamReader.ReadLine();

					if (line != null)
					{
						// Throws on non-numeric text or on values above 65535; the catch below
						// turns either case into a result of 0.
						result = ushort.Parse(line, CultureInfo.InvariantCulture);
					}
				}
			}
			catch (Exception e)
			{
				// The error is logged and not rethrown, so the constructor still completes with a
				// required version of 0.
				trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", filename, e.Message);
			}

			return result;
		}

		//-----------------------------------------------------------------------------
		private sealed class FirmwareVersionFunction : AssignerFunction
		{
			//-----------------------------------------------------------------------------
			public FirmwareVersionFunction()
				: base("SyncCardFirmwareVersionData"
					  , AssignerRegularity.Version | AssignerRegularity.Command
					  , 0
					  , 0
					  , DisplayAs.CoreVersionSyncCard
					  , null
					  , InputValidity.NotTooLong
					  , OutputValidity.Sometimes
					  , DisplayUnits.UnitsNone
					  , LedColourType.None
					  , true
				)
			{
			}

			//-----------------------------------------------------------------------------
			public void SendVersion(ushort current, ushort required, string status, bool allowUpdate)
			{
				// A zero version is shown blank rather than as "0"; for example, 0 gives "" and 22
				// gives "22".
				string currentVersion = current == 0 ? string.Empty : current.ToString(CultureInfo.InvariantCulture);
				string requiredVersion = required == 0 ? string.Empty : required.ToString(CultureInfo.InvariantCulture);
				// The device label depends on the product family option, not on the card itself.
				string deviceName = Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main";

				// The version is sent to displays as a list that holds a single entry.
				VersionListValueEventArgs vs = new VersionListValueEventArgs(new VersionData[] { new VersionData(deviceName, currentVersion, requiredVersion, status, allowUpdate, "Update", 0, 0,0,null) });
				SendToDisplays(vs);
			}

			//-----------------------------------------------------------------------------
			protected override void Input(ValueEventArgs e)
			{
			}
		}

		//-----------------------------------------------------------------------------
		private sealed class FirmwareUpdateFunction : AssignerFunction
		{
			private readonly string firmwareFile;
			private readonly ImageDictionaryActivityQueue owner;
			//-----------------------------------------------------------------------------
			public FirmwareUpdateFunction(string filename, ImageDictionaryActivityQueue owner)
				: base("SyncCardFirmwareUpdate"
					  , AssignerRegularity.Version | AssignerRegularity.Command
					  , 0
					  , 0
					  , DisplayAs.CoreUpdateSyncCard
					  , null
					  , InputValidity.ValidChar
					  , OutputValidity.Sometimes
			          , DisplayUnits.UnitsNone
			          , LedColourType.None
			          , true
				)
			{
				firmwareFile = filename;
				this.owner = owner;
			}

			/// <summary>
			/// Because the lock is static, overlapping update requests run one after another rather
			/// than updating the card at the same time.
			/// </summary>
			private static readonly object updateLock = new object();

			private void SendProgress(bool show, string message, int percent)
			{
				SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent, null));
			}

			//--------------------------------------------------------------------------
			private static void OnUpdateProgress(object sender, UpdateProgressEventArgs args)
			{
				// Caller holds the parameters object that RunUpdateTask passed to UpdateFirmware,
				// which is this function, so the cast matches that call.
				FirmwareUpdateFunction updateFunction = (FirmwareUpdateFunction)args.Caller;
				updateFunction.SendProgress(true, @"Updating...", args.ProgressPercent);
			}

			private static void RunUpdateTask(FirmwareUpdateFunction updateFunction)
			{
				try
				{
					// Names the task's thread for debugging; the finally block clears the name on
					// every exit path.
					ThreadManager.AddAndSetDebugName("RunUpdateTask");

					lock (updateLock)
					{
						trace.TraceEvent(TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");
						updateFunction.SendProgress(true, "Update Sync Card firmware...", 0);

						FirmwareUpdater updater = new FirmwareUpdater();
						// Blocks until the card's ConnectFunction returns, while progress events
						// arrive through OnUpdateProgress in the meantime.
						if (updater.UpdateFirmware(updateFunction, OnUpdateProgress, updateFunction.firmwareFile))
						{
							trace.TraceEvent(TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
							// Passing false hides the popup, and 100 marks completion.
							updateFunction.SendProgress(false, "Update of Sync Card firmware successful", 100);

							try
							{
								// The version is read back from the card so that displays show
								// what was actually installed. A failure here is only logged,
								// because the update itself has already succeeded.
								updateFunction.owner.ChangeVector = Singleton<SyncCardManager>.Instance.BatchBuildStubAndFindStore.NavigateForm();
							}
							catch (Exception e)
							{
								trace.TraceEvent(TraceEventType.Error, 0, $"RunUpdateTask: Failed to request firmware version after update: {e}");
							}
						}
						else
						{
							trace.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
							updateFunction.SendProgress(false, "Update of Sync Card firmware failed", 0);
						}
					}
				}
				catch (Exception exception)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", exception);
					updateFunction.SendProgress(false, "Update of Sync Card firmware failed", 0);
					// Rethrows only when the process is set to end on unhandled exceptions;
					// otherwise the failure ends with the progress message above.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}
			}

			//-----------------------------------------------------------------------------
			protected override void Input(ValueEventArgs e)
			{
				// Logs both versions before the update starts, since the user can request an
				// update while the card is up to date.
				trace.TraceEvent(TraceEventType.Information, 0, "User requested update of Sync Card firmware. Current version {0} Required version {1}", owner.ChangeVector, owner.requiredVersion);

				// Runs on the thread pool so that Input returns at once; the input value e is not
				// read.
				Task.Run(() => RunUpdate());
			}

			private void RunUpdate()
			{
				RunUpdateTask(this);
			}
		}

		//-----------------------------------------------------------------------------
		private class UpdateProgressEventArgs : EventArgs
		{
			public object Caller { get; set; }
			public int ProgressPercent { get; set; }
		}

		//-----------------------------------------------------------------------------
		private sealed class FirmwareUpdater
		{
			/// <summary>
			///     The object identifying the update in progress, passed back with each progress event.
			/// </summary>
			private object caller;

			public FirmwareUpdater()
			{
			}

			//----------------------------------------------------------------------------------
			/// <summary>
			///     Perform a firmware update.
			/// </summary>
			/// <param name="parameters">
			///     An object to identify the update.
			///     This object will be returned by the <paramref name="eventHandler" /> event method provided to this method.
			/// </param>
			/// <param name="eventHandler">
			///     A handler for the progress event. This event will be triggered multiple time during the course of the
			///     firmware update.
			/// </param>
			/// <param name="fileName">
			///     Filename of the firmware update containing the correct version of the firmware.
			/// </param>
			public bool UpdateFirmware(object parameters, System.EventHandler<ImageDictionaryActivityQueue.UpdateProgressEventArgs> eventHandler,
			                            string fileName)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "SyncCardManager: Sync card firmware update requested using file \"{0}\"", fileName);
				bool success = false;
				// Stored so that OnFirmwareProgress can return it as Caller on each progress
				// event.
				this.caller = parameters;
				// The handler is attached for this call and removed after ConnectFunction returns,
				// so a later update does not invoke it.
				this.UpdateProgress += eventHandler;
				VectorEditorActivityQueue baseCard = Singleton<SyncCardManager>.Instance.BatchBuildStubAndFindStore;
				// With no card present, success stays false and the caller reports the update as
				// failed.
				if (baseCard != null)
				{
					success = baseCard.ConnectFunction(fileName, OnFirmwareProgress);
				}
				else
				{
					trace.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
				}

				this.UpdateProgress -= eventHandler;
				this.caller = null;

				return success;
			}

			//-----------------------------------------------------------------------------
			private event EventHandler<UpdateProgressEventArgs> UpdateProgress;

			//-----------------------------------------------------------------------------
			private void OnFirmwareProgress(object sender, VectorEditorActivityQueue.DeviceTreeActivityQueue progress)
			{
				// Converts the card's progress object into the local event args, keeping only its
				// percentage together with the stored caller.
				UpdateProgress?.Invoke(this, new UpdateProgressEventArgs { Caller = caller, ProgressPercent = progress.ProgressPercent });
			}
		}
	}
}
