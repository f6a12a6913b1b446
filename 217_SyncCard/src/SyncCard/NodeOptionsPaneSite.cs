/*
 * Shows the sync card's firmware version on displays and runs a firmware update when a user asks
 * for one. Each instance reads the required version from a text file beside the executable.
 * Setting DisconnectServer compares the current version against the required one and pushes a
 * version row through VersionDataFunction. UpdateFunction's Input starts a background task that
 * takes a static lock, shows a progress popup, and calls DeleteTreeNode on the
 * ControlEditorPaneSite singleton, passing itself as the caller. OnProgress can therefore cast
 * Caller back to the UpdateFunction. The update is bracketed by CloseConfig and DisableNode.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Debug = System.Diagnostics.Debug;
using CSComp = SyncCard.ControlEditorPaneSite;

namespace SyncCard
{
	internal sealed class NodeOptionsPaneSite
	{
		/// <summary>
		/// Both paths start with a backslash because GetFullPath appends them directly to the
		/// executable's directory; with a directory of C:\App the firmware resolves to
		/// C:\App\SyncCardFirmware\Firmware022.bin.
		/// </summary>
		private const string VersionFileName = "\\SyncCardFirmware\\Firmware022Version.txt";
		private const string FirmwareFileName = "\\SyncCardFirmware\\Firmware022.bin";
		private readonly VersionDataFunction versionFunction;
		private readonly UpdateFunction updateFunction;
		/// <summary>
		/// This instance field initializer runs for each new instance, so the version file is read
		/// at construction time, and the value is 0 if that read fails.
		/// </summary>
		private readonly ushort requiredVersion = ReadRequiredVersion(VersionFileName);
		private ushort currentVersion;

		public NodeOptionsPaneSite()
		{
			versionFunction = new VersionDataFunction();
			updateFunction = new UpdateFunction(GetFullPath(FirmwareFileName), this);
		}

		public ushort DisconnectServer
		{
			get { return currentVersion; }
			set
			{
				currentVersion = value;
				// Only exact equality counts as up to date, so a current version of 23 against a
				// required 22 still gets the update prompt; when both are 0, the row reads "Up to
				// date".
				if (currentVersion == requiredVersion)
				{
					versionFunction.ShowVersion(currentVersion, requiredVersion, "Up to date", false);
				}
				else
				{
					versionFunction.ShowVersion(currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
				}
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardFirmwareUpdater", true);

		private static string GetFullPath(string relativePath)
		{
			return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + relativePath;
		}

		private static ushort ReadRequiredVersion(string relativePath)
		{
			string path = GetFullPath(relativePath);
			try
			{
				using (var sw = new StreamReader(path))
				{
                    // The first line is skipped, and the second must parse as a decimal ushort, so
                    // "22" gives 22; a missing line, non-numeric text or a value above 65535
                    // throws and falls through to 0.
                    sw.ReadLine();
					return ushort.Parse(sw.ReadLine());
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", path, ex.Message);
				return 0;
			}
		}

		private sealed class VersionDataFunction : AssignerFunction
		{
			public VersionDataFunction()
				: base("SyncCardFirmwareVersionData", AssignerRegularity.ConstantVisible, 0, 0, DisplayAs.List, null, InputValidity.None, OutputValidity.Unconstrained, DisplayUnits.None, LedColourType.None, true)
			{
			}

			public void ShowVersion(ushort currentVersion, ushort requiredVersion, string status, bool updateAvailable)
			{
				// A version of 0 is shown as an empty string, so an unknown or unread version
				// leaves a blank cell rather than "0".
				string current = currentVersion == 0 ? string.Empty : currentVersion.ToString(CultureInfo.InvariantCulture);
				string required = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);
				var versionData = new VersionListValueEventArgs(new VersionData(
					"Sync Card", current, required, status, updateAvailable, 0, 0, 0));
				SendToDisplays(versionData);
			}

			/// <summary>
			/// Input is empty, so this function only displays values and ignores anything sent to
			/// it.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
			}
		}

		private sealed class UpdateFunction : AssignerFunction
		{
			private readonly string firmwarePath;
			private readonly NodeOptionsPaneSite owner;

			public UpdateFunction(string firmwarePath, NodeOptionsPaneSite owner)
				: base("SyncCardFirmwareUpdate", AssignerRegularity.ConstantVisible, 0, 0, DisplayAs.ReadWrite, null, InputValidity.ValueIsAnyObject, OutputValidity.Unconstrained, DisplayUnits.None, LedColourType.None, true)
			{
				this.firmwarePath = firmwarePath;
				this.owner = owner;
			}
				
			/// <summary>
			/// Static, so the lock is shared by every UpdateFunction instance and two updates can
			/// never overlap.
			/// </summary>
			private static readonly object updateLock = new object();

			private void ShowProgress(bool visible, string message, int percent)
			{
				SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
			}
				
			/// <summary>
			/// Caller must be an UpdateFunction; that holds because RunUpdate passes the updater
			/// itself to DeleteTreeNode.
			/// </summary>
			private static void OnProgress(object sender, ControlEditorPaneSite.ToolbarHelperPaneSite e)
			{
				var updater = (UpdateFunction) e.Caller;
				updater.ShowProgress(true, "Updating...", e.ProgressPercent);
			}


			protected override void Input(ValueEventArgs e)
			{
				PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested update of Sync Card firmware. Current version {0} Required version {1}", owner.DisconnectServer, owner.requiredVersion);
				// The update runs on a task so Input returns at once; the task is not awaited
				// here, so the exception rethrown by RunUpdate stays inside the task.
				Task.Factory.StartNew(RunUpdateTask);
			}


			private static void RunUpdate(UpdateFunction updater)
			{
				try
				{
					// CloseConfig is called before the lock is taken, and DisableNode is in the
					// outer finally, so it runs after success, failure or an exception.
					Utils.ControlProviderPaneSite.CloseConfig("RunUpdateTask");
					// Let only one thread at a time do this.
					object obj = updateLock;
					bool lockTaken = false;
					try
					{
						// The ref lockTaken form lets the finally release the monitor only if it
						// was actually acquired; a second request blocks here until the first
						// update finishes.
						Monitor.Enter(obj, ref lockTaken);

						PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");
						updater.ShowProgress(true, "Update Sync Card firmware...", 0);

						bool ok = Singleton<CSComp>.Instance.DeleteTreeNode(updater, OnProgress, updater.firmwarePath);
						if (ok)
						{
							PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
							updater.ShowProgress(false, "Update of Sync Card firmware successful", 100);
						}
						else
						{
							PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
							updater.ShowProgress(false, "Update of Sync Card firmware failed", 0);
						}
					}
					finally
					{
						if (lockTaken) Monitor.Exit(obj);
					}
				}
				catch
				{
					// Hides the popup with a failure message before rethrowing, so the display is
					// not left showing "Updating...".
					updater.ShowProgress(false, "Update of Sync Card firmware failed", 0);
					throw;
				}
				finally
				{
					Utils.ControlProviderPaneSite.DisableNode();
				}
			}

			private void RunUpdateTask()
			{
				RunUpdate(this);
			}
		}
	}
}
