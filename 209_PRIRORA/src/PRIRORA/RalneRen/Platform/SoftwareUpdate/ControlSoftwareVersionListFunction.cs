/*
 * Publishes a single version entry for the running control software, covering the current version,
 * any update found on a removable disk, a status text and whether an update may be started. A
 * refresh is requested when the object is built, when its label is renamed, when a disk is added
 * or removed, and when initialisation ends. Each refresh runs on a thread-pool task. A mutex makes
 * refreshes run one after another, so their display updates do not interleave.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.RalneRen.Platform.SoftwareUpdate
{
	public sealed class ControlSoftwareVersionListFunction : AssignerFunction
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ControlSoftwareVersionListFunction", SourceLevels.Information);
		/// <summary>
		/// Label sent as the name of the version entry; SetVersionDataName replaces it and triggers
		/// a refresh.
		/// </summary>
		private string versionDataName = "Control Software";
		private readonly Mutex mutex = new Mutex();

		public ControlSoftwareVersionListFunction()
			: base("ControlSoftwareVersionData", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsVersionData, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
			ChangeSoftwareVersionData();

			var diskManager = FileSystemFuncs.DiskMgr;
			diskManager.DiskAddHandler += OnDiskAdded;
			diskManager.DiskRemHandler += OnDiskRemoved;
			LifetimeManagement.OnEndInit += OnEndInit;
		}

		public void SetVersionDataName(string versionDataName)
		{
			this.versionDataName = versionDataName;
			ChangeSoftwareVersionData();
		}

		/// <summary>
		/// Display input is ignored; the base is constructed with InputInvalid.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}

		private void ChangeSoftwareVersionData()
		{
			// Runs the refresh off the caller's thread, so the constructor and disk events return
			// at once.
			Task.Run(new Action(SendInformationToDisplays));
		}

		private void OnDiskAdded(string path)
		{
			ChangeSoftwareVersionData();
		}

		private void OnDiskRemoved(string path)
		{
			ChangeSoftwareVersionData();
		}

		private void OnEndInit(object sender, EventArgs e)
		{
			ChangeSoftwareVersionData();
		}

		private void SendInformationToDisplays()
		{
			bool lockTaken = false;

			try
			{
				ThreadManager.AddAndSetDebugName("ControlSoftwareVersionListFunction.SendInformationToDisplays");
				try
				{
					// WaitOne has no timeout, so a refresh that overlaps another waits for it to
					// finish.
					lockTaken = mutex.WaitOne();
				}
				catch (AbandonedMutexException)
				{
					// An abandoned mutex still passes ownership to this thread, so it counts as
					// taken and is released in finally.
					lockTaken = true;
				}
				
				if (!lockTaken)
				{
					traceSource.TraceInformation("Another refresh is already in progress.");
					return;
				}

				string currentVersion = ProcessUtil.ExecutableVersionInfo.FileVersion;

				if (string.IsNullOrEmpty(currentVersion))
				{
					SendToDisplays(new VersionListValueEventArgs(new[] { new VersionData(versionDataName, string.Empty, string.Empty, "Error: No current version", false, "Update") }));
					return;
				}

				string updateVersion = string.Empty;

				// While the application is initialising, no update file is looked for, so
				// updateVersion stays empty and the status becomes "No valid update file found".
				if (!LifetimeManagement.ApplicationIsInitialising && global::PRIRORA.RalneRen.Platform.ControlSoftwareUpdater.FindUpdateFile(out var updateFilePath, out var updateFileName))
				{
					traceSource.TraceInformation("Found potential update file " + updateFilePath);

					try
					{
						// Interim entry shown while the file is being verified, which can involve
						// running an external tool.
						SendToDisplays(new VersionListValueEventArgs(new[] { new VersionData(versionDataName, currentVersion, string.Empty, "Verifying update file", false, "Update") }));

						global::PRIRORA.RalneRen.Platform.ControlSoftwareUpdater.VerifyUpdateFile(updateFilePath, ref updateVersion);

						traceSource.TraceInformation("Verified update file with version " + updateVersion);
					}
					catch (SoftwareUpdateException updateException)
					{
						traceSource.TraceEvent(TraceEventType.Error, 0, "Update file verification failed with: " + updateException.Message);
						// A failed verification clears the version, so the entry reports that no
						// valid update was found.
						updateVersion = string.Empty;
					}
					catch (Exception ex)
					{
						traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Update file verification failed with: {0}", ex));
						updateVersion = string.Empty;
					}
				}

				// Example: if the current and update versions are both 5.2.20.51000, the status is
				// "Up to date"; if the update version is empty, the status is "No valid update
				// file found"; any other non-empty update version keeps the press-and-hold prompt.
				string status = "Press and hold button to start update";

				if (string.IsNullOrEmpty(updateVersion))
				{
					status = "No valid update file found";
				}
				else if (currentVersion == updateVersion)
				{
					status = "Up to date";
				}

				// An update is offered only for a different, non-blank version, and only on
				// Windows Embedded.
				var updateAvailable = !string.IsNullOrWhiteSpace(updateVersion) && updateVersion != currentVersion && PRIRORA.UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded;
				var versionData = new VersionData(versionDataName, currentVersion, updateVersion, status, updateAvailable, "Update");

				SendToDisplays(new VersionListValueEventArgs(new[] { versionData }));
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("SendInformationToDisplays failed with: {0}", ex));
			}
			finally
			{
				// The mutex is released only if this thread owns it; releasing a mutex it does not
				// own would throw.
				if (lockTaken)
				{
					mutex.ReleaseMutex();
				}

				ThreadManager.ClearDebugName();
			}
		}
	}
}
