/*
 * Runs a control software update on a background thread when this assigner function receives
 * input. The thread finds an installer on a removable drive and copies it into C:\PRIRORA\.
 * AddinDesignerDirectoryManager then verifies the copy and supplies its version. The thread runs
 * the installer, starts that version's reboot script and requests exit and shutdown. Progress and
 * failures reach the displays as progress-popup values, and the local copy is deleted however the
 * run ends.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SoftwareUpdate;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.Versioning;
namespace PRIRORA.RalneRen.Platform
{
	internal sealed class QueueTableDirectoryManager : AssignerFunction
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ControlSoftwareUpdateFunction", SourceLevels.Information);

		/// <summary>
		/// Maps installer exit codes to readable text; RunInstaller reports any other non-zero code
		/// by its number, for example "Error code 5".
		/// </summary>
		private static readonly Dictionary<int, string> installerErrors = new Dictionary<int, string>
		{
			{
				100,
				"Cannot install on a non-embedded platform."
			},
			{
				101,
				"Unsupported Windows Embedded version."
			},
			{
				102,
				"Cannot install without administrator privileges."
			},
			{
				103,
				"Unable to configure firewall."
			}
		};

		public QueueTableDirectoryManager()
			: base("ControlSoftwareUpdate", AssignerRegularity.Extra, 0, 0, DisplayAs.BailCounter)
		{
		}

		public void PublishDevice(bool showProgress, string message, int percent)
		{
			SendToDisplays(new ProgressPopupValueEventArgs(showProgress, message, percent));
		}

		/// <summary>
		/// A BoolValueEventArgs input passes its value as the finish flag; any other input type
		/// counts as true.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "User requested software update.");
			Thread thread = new Thread(UpdateSoftwareThread);
			thread.IsBackground = true;
			thread.Name = "Control Software Update";
			PRIRORA.UtilsLib.ThreadManager.Add(thread);
			thread.Start(e is BoolValueEventArgs boolValueEventArgs ? boolValueEventArgs.BoolValue : true);
		}

		private void UpdateSoftwareThread(object state)
		{
			bool expected = true;
			PRIRORA.UtilsLib.ThreadManager.Add((string)null);
			string localFile = null;
			try
			{
				bool finish = (bool)state;
				if (!AddinDesignerDirectoryManager.FindUpdateFile(out var sourceFile, out var fileName))
				{
					throw new SoftwareUpdateException("Could not find an update file.");
				}
				// Earlier copies that match the pattern are removed first, because File.Copy
				// without overwrite throws when the target already exists.
				Directory.GetFiles("C:\\PRIRORA\\", AddinDesignerDirectoryManager.UpdateFilePattern).ToList().ForEach(File.Delete);
				PublishDevice(showProgress: true, "Copying update file", 10);
				localFile = Path.Combine("C:\\PRIRORA\\", fileName);
				File.Copy(sourceFile, localFile);
				PublishDevice(showProgress: true, "Verifying update file", 20);
				string version = string.Empty;
				AddinDesignerDirectoryManager.VerifyUpdateFile(localFile, ref version);
				FileVersionInfo executableVersionInfo = PRIRORA.UtilsLib.ProcessUtil.ExecutableVersionInfo;
				// A version that exactly matches the running executable's FileVersion aborts the
				// update; when the version info is null, this check is skipped.
				if (executableVersionInfo != null && executableVersionInfo.FileVersion == version)
				{
					throw new SoftwareUpdateException("Cannot update to the currently running version.");
				}
				trace.TraceEvent(TraceEventType.Information, 0, "Updating with software version " + version);
				PublishDevice(showProgress: true, "Installing update " + version, 30);
				// RunInstaller blocks until the installer exits, so the later percentages follow
				// fixed sleeps, not installer progress.
				RunInstaller(localFile);
				Thread.Sleep(5000);
				PublishDevice(showProgress: true, "Installing update " + version, 70);
				Thread.Sleep(1000);
				PublishDevice(showProgress: true, "Installing update " + version, 80);
				File.Delete(localFile);
				// When the flag is true, the popup closes at 100 percent before the reboot; when
				// false, it stays open at 90 percent.
				if (finish == expected)
				{
					PublishDevice(showProgress: false, "Update finished", 100);
				}
				else
				{
					PublishDevice(showProgress: true, "Finishing update", 90);
				}
				Thread.Sleep(5000);
				RunRebootScript(PRIRORA.TempestUtils.SystemFilePaths.WinEmbApplicationInstallRootDir + "v" + version + "\\RebootFromHere.cmd");
				Thread.Sleep(10000);
				PRIRORA.SystemStartSequencerClientLib.SystemStartSequencerClient.Instance.RequestExitAndShutdown();
			}
			catch (SoftwareUpdateException ex)
			{
				PublishDevice(showProgress: false, "Update failed: " + ex.Message, 0);
				trace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex.Message);
			}
			catch (Exception ex)
			{
				PublishDevice(showProgress: false, "Update failed", 0);
				trace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex);
			}
			finally
			{
				try
				{
					// localFile stays null until just before the copy, so a failed search deletes
					// nothing; File.Delete on a file already deleted at the end of a successful
					// run does not throw.
					if (localFile != null)
					{
						File.Delete(localFile);
					}
				}
				catch (Exception ex)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread could not delete update file with: {0}", ex.Message);
				}
			}
		}

		private static void RunInstaller(string installerPath)
		{
			string directoryName = Path.GetDirectoryName(installerPath);
			// GetDirectoryName gives null for a root path, and this check rejects that before any
			// process starts; the installer then runs in its own folder with /S as its only
			// argument.
			if (directoryName == null)
			{
				throw new SoftwareUpdateException("Missing directory name for installer.");
			}
			using (Process process = new Process())
			{
				process.StartInfo.FileName = installerPath;
				process.StartInfo.Arguments = "/S";
				process.StartInfo.WorkingDirectory = directoryName;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.CreateNoWindow = true;
				if (!process.Start())
				{
					throw new SoftwareUpdateException("The installer did not begin successfully.");
				}
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					if (installerErrors.TryGetValue(process.ExitCode, out var value))
					{
						throw new SoftwareUpdateException("The installer did not complete successfully. " + value);
					}
					throw new SoftwareUpdateException($"The installer did not complete successfully. Error code {process.ExitCode}");
				}
			}
		}

		/// <summary>
		/// Runs the script with a hidden window and waits for it to exit; a non-zero exit code
		/// throws.
		/// </summary>
		private static void RunRebootScript(string scriptPath)
		{
			using (Process process = new Process())
			{
				process.StartInfo.FileName = scriptPath;
				process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				if (!process.Start())
				{
					throw new SoftwareUpdateException("The reboot script did not begin successfully.");
				}
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					throw new SoftwareUpdateException($"The reboot script did not complete successfully. Error code {process.ExitCode}");
				}
			}
		}
	}
}
