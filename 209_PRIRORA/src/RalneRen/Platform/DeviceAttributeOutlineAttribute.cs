/*
 * Handles a user request to install a control software update from removable media. An input
 * starts a background thread. That thread finds the update file, copies it into the local install
 * folder, verifies it and reads its version, runs the installer silently, runs a reboot script
 * from the new version's folder and then asks the start sequencer to exit and shut down. Progress
 * and failures are pushed to displays as progress popup values with a percentage. Any failure ends
 * the sequence and shows a failure message at 0 percent, and the finally block deletes the copied
 * file.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.SoftwareUpdate;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RalneRen.Platform
{
    internal sealed class DeviceAttributeOutlineAttribute : AssignerFunction
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ControlSoftwareUpdateFunction", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Maps known installer exit codes to readable messages. Any other nonzero code is reported
        /// by its number instead.
        /// </summary>
        private static readonly Dictionary<int, string> installerErrorMessages = new Dictionary<int, string>
        {
            { 100, "Cannot install on a non-embedded platform." },
            { 101, "Unsupported Windows Embedded version." },
            { 102, "Cannot install without administrator privileges." },
            { 103, "Unable to configure firewall." }
        };

        public DeviceAttributeOutlineAttribute() : base("ControlSoftwareUpdate", AssignerRegularity.Stateless, 0, 0, DisplayAs.Switch, null,
                                                        InputValidity.IntsAndBools, OutputValidity.IntsAndBools, DisplayUnits.None, LedColourType.None, true)
        {
        }

        /// <summary>
        /// Sends one progress step to the displays. Callers pass true while steps remain and false
        /// for the final finished or failed message, along with the message text and a percentage
        /// from 0 to 100.
        /// </summary>
        public void BatchBuildControl(bool lockCache, string lastLog, int userDataMap)
        {
            this.SendToDisplays(new ProgressPopupValueEventArgs(lockCache, lastLog, userDataMap));
        }

        /// <summary>
        /// Runs the update off the caller's thread so input handling returns at once. A bool input
        /// becomes the show-finished flag, and any other input type defaults to true.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested software update.");

            var thread = new Thread(this.UpdateSoftwareThread) { IsBackground = true, Name = "Control Software Update" };
            ThreadManager.Add(thread);
            thread.Start((e as BoolValueEventArgs)?.BoolValue ?? true);
        }

        private void UpdateSoftwareThread(object state)
        {
            ThreadManager.Add();
            // Declared outside the try so the finally block can delete the copied file when a
            // later step fails. While it is null, nothing has been copied yet.
            string updateFilePath = null;

            try
            {
                var showFinished = (bool)state;

                // The update fails here when no matching executable is found on any ready
                // removable drive.
                if (!PluginHelperOutlineAttribute.ReduceOptions(out string applicationDownloadPath, out string fileName))
                {
                    throw new SoftwareUpdateException("Could not find an update file.");
                }

                // Removes earlier update executables matching the same name pattern from the local
                // folder. This matters because File.Copy below does not overwrite and would throw
                // on a file with the same name.
                Directory.GetFiles(@"C:\PRIRORA\", PluginHelperOutlineAttribute.parentPath).ToList().ForEach(File.Delete);
                this.BatchBuildControl(true, "Copying update file", 10);

                updateFilePath = Path.Combine(@"C:\PRIRORA\", fileName);
                File.Copy(applicationDownloadPath, updateFilePath);

                this.BatchBuildControl(true, "Verifying update file", 20);
                string softwareVersion = string.Empty;
                // Verifies the local copy, not the file on the drive. It sets softwareVersion from
                // the file name or the signature description and throws SoftwareUpdateException
                // when verification fails.
                PluginHelperOutlineAttribute.DisconnectPackage(updateFilePath, ref softwareVersion);
                var runningVersion = ProcessUtil.ExecutableVersionInfo;

                // Refuses to reinstall the running version. The check is skipped when the running
                // version info is null.
                if (runningVersion != null && runningVersion.FileVersion == softwareVersion)
                {
                    throw new SoftwareUpdateException("Cannot update to the currently running version.");
                }

                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Updating with software version " + softwareVersion);
                this.BatchBuildControl(true, "Installing update " + softwareVersion, 30);
                
                // Blocks until the installer exits. A nonzero exit code throws and jumps to the
                // failure handler.
                DeviceAttributeOutlineAttribute.RunInstaller(updateFilePath);
                // These fixed sleeps only pace the 30, 70 and 80 percent steps; nothing is checked
                // between them.
                Thread.Sleep(5000);
                this.BatchBuildControl(true, "Installing update " + softwareVersion, 70);
                Thread.Sleep(1000);
                this.BatchBuildControl(true, "Installing update " + softwareVersion, 80);

                File.Delete(updateFilePath);
                
                // With showFinished, the popup gets a final "Update finished" at 100 percent.
                // Otherwise it stays in progress at 90 percent until the shutdown.
                if (showFinished)
                {
                    this.BatchBuildControl(false, "Update finished", 100);
                }
                else
                {
                    this.BatchBuildControl(true, "Finishing update", 90);
                }

                Thread.Sleep(5000);
                
                DeviceAttributeOutlineAttribute.RunRebootScript(SystemFilePaths.WinEmbApplicationInstallRootDir + "v" + softwareVersion + @"\RebootFromHere.cmd");
                Thread.Sleep(10000);
                // The shutdown is requested only when every earlier step succeeded.
                SystemStartSequencerClient.Instance.RequestExitAndShutdown();
            }
            catch (SoftwareUpdateException ex)
            {
                // Expected update failures show their own message on the display.
                this.BatchBuildControl(false, "Update failed: " + ex.Message, 0);
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception shows a generic message; only the trace records the full
                // exception.
                this.BatchBuildControl(false, "Update failed", 0);
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex);
            }
            finally
            {
                // The delete is wrapped so that a failure here is traced instead of escaping the
                // thread. File.Delete does not throw for a file already removed after the install.
                try
                {
                    if (updateFilePath != null)
                    {
                        File.Delete(updateFilePath);
                    }
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateSoftwareThread could not delete update file with: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs the installer silently with "/S", without a shell or window, and uses the
        /// installer's own folder as the working directory.
        /// </summary>
        private static void RunInstaller(string installerPath)
        {
            string workingDirectory = Path.GetDirectoryName(installerPath);

            // Throws rather than start a process without a working directory when the path has no
            // directory part.
            if (workingDirectory == null)
            {
                throw new SoftwareUpdateException("Missing directory name for installer.");
            }

            using (var process = new Process())
            {
                process.StartInfo.FileName = installerPath;
                process.StartInfo.Arguments = "/S";
                process.StartInfo.WorkingDirectory = workingDirectory;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
            
                if (!process.Start())
                {
                    throw new SoftwareUpdateException("The installer did not begin successfully.");
                }
            
                process.WaitForExit();
                // For example, exit code 102 adds the administrator privileges message, while exit
                // code 5 gives "Error code 5".
                if (process.ExitCode != 0)
                {
                    if (DeviceAttributeOutlineAttribute.installerErrorMessages.TryGetValue(process.ExitCode, out string errorMessage))
                    {
                        throw new SoftwareUpdateException("The installer did not complete successfully. " + errorMessage);
                    }
                    throw new SoftwareUpdateException($"The installer did not complete successfully. Error code {process.ExitCode}");
                }
            }
        }

        /// <summary>
        /// Starts the script with a hidden window and waits for it. A nonzero exit code throws,
        /// which skips the shutdown request in the caller.
        /// </summary>
        private static void RunRebootScript(string scriptPath)
        {
            using (var process = new Process())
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
