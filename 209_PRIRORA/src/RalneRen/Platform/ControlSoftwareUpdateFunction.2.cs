/*
 * Runs a control-software update from removable media on a background thread and reports each
 * stage to progress-popup displays. Input starts the thread and passes a flag saying whether the
 * final message should close the popup. The thread finds the update file through
 * ControlSoftwareUpdater, copies it into a fixed local folder, verifies it and reads its version.
 * It then runs the installer, then a reboot script from the installed version's folder, and then
 * requests system exit and shutdown. Any failure ends the sequence with a closing popup that
 * reports it, and the local copy is deleted on every path.
 */
namespace PRIRORA.RalneRen.Platform
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.SoftwareUpdate;
    using PRIRORA.SystemStartSequencerClientLib;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;

    internal sealed class ControlSoftwareUpdateFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("ControlSoftwareUpdateFunction", SourceLevels.Information);

        /// <summary>
        /// Maps installer exit codes to readable reasons that RunInstaller appends to its failure
        /// message; codes not listed here are reported by number instead.
        /// </summary>
        private static readonly Dictionary<int, string> InstallerErrorMessages = new Dictionary<int, string>
        {
            { 100, "Cannot install on a non-embedded platform." },
            { 101, "Unsupported Windows Embedded version." },
            { 102, "Cannot install without administrator privileges." },
            { 103, "Unable to configure firewall." }
        };

        public ControlSoftwareUpdateFunction()
            : base("ControlSoftwareUpdate", AssignerRegularity.Irregular, 0, 0, DisplayAs.ProgressPopup, null, InputValidity.Always, OutputValidity.Always, DisplayUnits.None, LedColourType.None, true)
        {
        }

        /// <summary>
        /// Send progress information to any displays that are giving feedback to the user.
        /// </summary>
        /// <param name="show">Indicates whether the progress should continue to be shown.</param>
        /// <param name="message">The progress message.</param>
        /// <param name="percent">The completion percentage (0-100).</param>
        public void SendProgress(bool show, string message, int percent)
        {
            this.SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent, null));
        }

        /// <summary>
        /// Handle user input to the function by starting the software update.
        /// </summary>
        ///
        /// <param name="e">
        /// An instance of <see cref="ValueEventArgs"/> type providing the information about the Event occurrence.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "User requested software update.");

            /* Run the actual update process in another thread so we don't block the UI thread. */
            var updateThread = new Thread(this.UpdateSoftwareThread)
            {
                IsBackground = true,
                Name = "Control Software Update"
            };
            ThreadManager.Add(updateThread);
            // The thread state is a boxed bool that UpdateSoftwareThread reads back. A
            // BoolValueEventArgs supplies its own value, and any other event args default to true.
            updateThread.Start(e is BoolValueEventArgs boolArgs ? boolArgs.BoolValue : true);
        }

        private void UpdateSoftwareThread(object state)
        {
            ThreadManager.Add();
            string updateFilePath = null;

            try
            {
                // When true, the 100% message hides the popup before the reboot. When false, the
                // popup stays up at 90% through the reboot and shutdown steps.
                var reportFinished = (bool)state;
                string sourcePath;
                string fileName;

                if (!ControlSoftwareUpdater.FindUpdateFile(out sourcePath, out fileName))
                {
                    throw new SoftwareUpdateException("Could not find an update file.");
                }

                // Earlier update files matching the pattern are cleared first because File.Copy
                // does not overwrite. This lets the same file name be copied again and leaves only
                // one installer in the folder.
                Directory.GetFiles(@"C:\PRIRORA\", ControlSoftwareUpdater.UpdateFilePattern).ToList().ForEach(File.Delete);

                this.SendProgress(true, "Copying update file", 10);
                updateFilePath = Path.Combine(@"C:\PRIRORA\", fileName);
                File.Copy(sourcePath, updateFilePath);

                this.SendProgress(true, "Verifying update file", 20);
                // Starts empty; VerifyUpdateFile fills it from the file name or the signature
                // description and throws unless the result is a four-part version.
                var version = string.Empty;
                ControlSoftwareUpdater.VerifyUpdateFile(updateFilePath, ref version);

                // The pattern match skips this check when no version info is available. Otherwise,
                // installing the exact version already running is refused before the installer
                // starts.
                if (ProcessUtil.ExecutableVersionInfo is FileVersionInfo executableVersion && executableVersion.FileVersion == version)
                {
                    throw new SoftwareUpdateException("Cannot update to the currently running version.");
                }

                Tracer.TraceEvent(TraceEventType.Information, 0, "Updating with software version " + version);

                this.SendProgress(true, "Installing update " + version, 30);
                RunInstaller(updateFilePath);

                // These sleeps are plain delays between fixed progress steps. The percentages do
                // not come from the installer, which has already exited by this point.
                Thread.Sleep(5000);
                this.SendProgress(true, "Installing update " + version, 70);

                Thread.Sleep(1000);
                this.SendProgress(true, "Installing update " + version, 80);

                // The finally block deletes the file again; File.Delete raises no error when the
                // file no longer exists.
                File.Delete(updateFilePath);
                if (reportFinished)
                {
                    this.SendProgress(false, "Update finished", 100);
                }
                else
                {
                    this.SendProgress(true, "Finishing update", 90);
                }

                Thread.Sleep(5000);

                RunRebootScript(SystemFilePaths.WinEmbApplicationInstallRootDir + "v" + version + @"\RebootFromHere.cmd");

                Thread.Sleep(10000);

                SystemStartSequencerClient.Instance.RequestExitAndShutdown();
            }
            catch (SoftwareUpdateException e)
            {
                // Update-specific failures show their own message to the user, and show false with
                // 0% closes the popup.
                this.SendProgress(false, "Update failed: " + e.Message, 0);
                Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", e.Message);
            }
            catch (Exception e)
            {
                // Any other exception shows only generic text on screen, while the full exception,
                // including its stack trace, goes to the trace log.
                this.SendProgress(false, "Update failed", 0);
                Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", e);
            }
            finally
            {
                // Cleanup errors are only traced, so they cannot replace the outcome already
                // reported. updateFilePath is still null if the failure came before the copy
                // target was set.
                try
                {
                    if (updateFilePath != null)
                    {
                        File.Delete(updateFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread could not delete update file with: {0}", ex.Message);
                }
            }
        }

        private static void RunInstaller(string installerPath)
        {
            /* Run the installer as the current user. */
            var workingDirectory = Path.GetDirectoryName(installerPath);
            // GetDirectoryName returns null for a root path, so the installer is never started
            // without a working directory.
            if (workingDirectory == null)
            {
                throw new SoftwareUpdateException("Missing directory name for installer.");
            }

            // Starts without a shell or window and waits synchronously, so the update thread
            // blocks until the installer exits.
            using (var installer = new Process())
            {
                installer.StartInfo.FileName = installerPath;
                installer.StartInfo.Arguments = "/S";
                installer.StartInfo.WorkingDirectory = workingDirectory;
                installer.StartInfo.UseShellExecute = false;
                installer.StartInfo.CreateNoWindow = true;

                if (!installer.Start())
                {
                    throw new SoftwareUpdateException("The installer did not begin successfully.");
                }

                installer.WaitForExit();
                // Example: exit code 102 gives "The installer did not complete successfully.
                // Cannot install without administrator privileges.", while exit code 5 gives "...
                // Error code 5".
                if (installer.ExitCode != 0)
                {
                    if (InstallerErrorMessages.TryGetValue(installer.ExitCode, out var errorMessage))
                    {
                        throw new SoftwareUpdateException("The installer did not complete successfully. " + errorMessage);
                    }

                    throw new SoftwareUpdateException(string.Format("The installer did not complete successfully. Error code {0}", installer.ExitCode));
                }
            }
        }

        private static void RunRebootScript(string scriptPath)
        {
            using (var script = new Process
            {
                StartInfo =
                {
                    FileName = scriptPath,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            })
            {
                if (!script.Start())
                {
                    throw new SoftwareUpdateException("The reboot script did not begin successfully.");
                }

                // Blocks until the script ends; a nonzero exit code becomes a failure that stops
                // the update before the shutdown request.
                script.WaitForExit();
                if (script.ExitCode != 0)
                {
                    throw new SoftwareUpdateException(string.Format("The reboot script did not complete successfully. Error code {0}", script.ExitCode));
                }
            }
        }
    }
}
