/*
 * Runs a control software update on a worker thread that any input to this function starts. The
 * thread finds the installer on a removable drive, copies it under C:\PRIRORA, verifies it and
 * reads its version. It then runs the installer with /S, runs the new version's reboot script and
 * asks the start sequencer to shut down. Progress and failures reach the displays through
 * ShowProgress as popup values with a percentage. A SoftwareUpdateException's message is shown to
 * the user, while any other exception shows a bare failure and is traced in full. The finally
 * block deletes the copied installer, and a failure to delete is only traced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.SoftwareUpdate
{
    /// <summary>
    ///  Installs a control software update found on a removable drive and then restarts the system.
    /// </summary>
    internal sealed class ControlSoftwareUpdateFunction : AssignerFunction
    {
        private const string UpdateDirectory = "C:\\PRIRORA\\";

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ControlSoftwareUpdateFunction", SourceLevels.Information);

        /// <summary>
        /// Maps installer exit codes to readable reasons; exit code 102, for example, produces "The
        /// installer did not complete successfully. Cannot install without administrator
        /// privileges."
        /// </summary>
        private static readonly Dictionary<int, string> s_installerErrors = new Dictionary<int, string>
        {
            { 100, "Cannot install on a non-embedded platform." },
            { 101, "Unsupported Windows Embedded version." },
            { 102, "Cannot install without administrator privileges." },
            { 103, "Unable to configure firewall." }
        };

        public ControlSoftwareUpdateFunction()
            : base("ControlSoftwareUpdate", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsUpdateProgress, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
        }

        public void ShowProgress(bool inProgress, string text, int percent)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, text, percent));
        }

        protected override void Input(ValueEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "User requested software update.");
            // Runs as a background thread so it does not keep the process alive.
            var updateThread = new Thread(UpdateSoftwareThread) { IsBackground = true, Name = "Control Software Update" };
            ThreadManager.Add(updateThread);
            var boolArgs = e as BoolValueEventArgs;
            // A null or non-bool input means the final progress reports completion.
            bool reportFinished = boolArgs != null ? boolArgs.BoolValue : true;
            updateThread.Start(reportFinished);
        }

        private void UpdateSoftwareThread(object state)
        {
            ThreadManager.Add();
            string installerPath = null;
            try
            {
                var reportFinished = (bool)state;
                string sourcePath;
                string fileName;
                if(!ModuleInitializer.FindUpdateFile(out sourcePath, out fileName))
                {
                    throw new SoftwareUpdateException("Could not find an update file.");
                }

                // Removing earlier copies matters because File.Copy below does not overwrite, and
                // a leftover file of the same name would make it throw.
                Directory.GetFiles(UpdateDirectory, ModuleInitializer.s_variantInstallerSearchPattern).ToList().ForEach(File.Delete);

                ShowProgress(true, "Copying update file", 10);
                installerPath = Path.Combine(UpdateDirectory, fileName);
                File.Copy(sourcePath, installerPath);

                ShowProgress(true, "Verifying update file", 20);
                var version = string.Empty;
                // Verification runs on the local copy, so the bytes checked are the ones later
                // installed; version starts empty and VerifyUpdateFile fills it in.
                ModuleInitializer.VerifyUpdateFile(installerPath, ref version);

                var runningVersion = ProcessUtil.ExecutableVersionInfo;
                if(runningVersion != null && runningVersion.FileVersion == version)
                {
                    throw new SoftwareUpdateException("Cannot update to the currently running version.");
                }

                s_trace.TraceEvent(TraceEventType.Information, 0, "Updating with software version " + version);
                ShowProgress(true, "Installing update " + version, 30);
                RunInstaller(installerPath);
                // These fixed delays only pace the progress display; RunInstaller has already
                // waited for the installer to exit.
                Thread.Sleep(5000);
                ShowProgress(true, "Installing update " + version, 70);
                Thread.Sleep(1000);
                ShowProgress(true, "Installing update " + version, 80);
                // Deleting again in the finally block is harmless because File.Delete ignores a
                // missing file.
                File.Delete(installerPath);

                // With reportFinished false, the popup is left marked in progress at 90 percent
                // rather than finished at 100.
                if(reportFinished)
                {
                    ShowProgress(false, "Update finished", 100);
                }
                else
                {
                    ShowProgress(true, "Finishing update", 90);
                }

                Thread.Sleep(5000);
                RunRebootScript(SystemFilePaths.WinEmbApplicationInstallRootDir + "v" + version + "\\RebootFromHere.cmd");
                Thread.Sleep(10000);
                SystemStartSequencerClient.Instance.RequestExitAndShutdown();
            }
            catch(SoftwareUpdateException ex)
            {
                ShowProgress(false, "Update failed: " + ex.Message, 0);
                s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex.Message);
            }
            catch(Exception ex)
            {
                ShowProgress(false, "Update failed", 0);
                s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex);
            }
            finally
            {
                try
                {
                    // installerPath is null only when the failure came before the copy target was
                    // chosen.
                    if(installerPath != null)
                    {
                        File.Delete(installerPath);
                    }
                }
                catch(Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread could not delete update file with: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Blocks until the installer exits. A nonzero exit code becomes a SoftwareUpdateException,
        /// with a reason from s_installerErrors when the code is known and the bare code otherwise.
        /// </summary>
        private static void RunInstaller(string installerPath)
        {
            var directory = Path.GetDirectoryName(installerPath);
            if(directory == null)
            {
                throw new SoftwareUpdateException("Missing directory name for installer.");
            }

            using(var installerProcess = new Process())
            {
                installerProcess.StartInfo.FileName = installerPath;
                installerProcess.StartInfo.Arguments = "/S";
                installerProcess.StartInfo.WorkingDirectory = directory;
                installerProcess.StartInfo.UseShellExecute = false;
                installerProcess.StartInfo.CreateNoWindow = true;
                if(!installerProcess.Start())
                {
                    throw new SoftwareUpdateException("The installer did not begin successfully.");
                }

                installerProcess.WaitForExit();

                if(installerProcess.ExitCode != 0)
                {
                    string reason;
                    if(s_installerErrors.TryGetValue(installerProcess.ExitCode, out reason))
                    {
                        throw new SoftwareUpdateException("The installer did not complete successfully. " + reason);
                    }

                    throw new SoftwareUpdateException(string.Format("The installer did not complete successfully. Error code {0}", installerProcess.ExitCode));
                }
            }
        }

        /// <summary>
        /// Blocks until the script exits and treats a nonzero exit code as failure.
        /// </summary>
        private static void RunRebootScript(string scriptPath)
        {
            using(var rebootProcess = new Process())
            {
                rebootProcess.StartInfo.FileName = scriptPath;
                rebootProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                if(!rebootProcess.Start())
                {
                    throw new SoftwareUpdateException("The reboot script did not begin successfully.");
                }

                rebootProcess.WaitForExit();

                if(rebootProcess.ExitCode != 0)
                {
                    throw new SoftwareUpdateException(string.Format("The reboot script did not complete successfully. Error code {0}", rebootProcess.ExitCode));
                }
            }
        }
    }
}
