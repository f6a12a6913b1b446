/*
 * Installs a control software update when the function receives input, on a dedicated background
 * thread that reports progress to the displays as a popup. The thread finds an update file on
 * removable media, replaces any earlier copy under C:\PRIRORA\, and verifies the copy through
 * ControlSoftwareUpdater. It refuses to install the version already running. It then runs the
 * installer silently, runs the new version's reboot script and asks the start sequencer to exit
 * and shut down. SoftwareUpdateException messages are shown to the user, while other failures show
 * a generic message. The copied installer is deleted on every path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SoftwareUpdate;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;
using ThreadState = System.Threading.ThreadState;

// ReSharper disable once CheckNamespace
namespace PRIRORA.RalneRen
{
    internal sealed class ControlSoftwareUpdateFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource ComPortsTrace =
            new SeverityTraceSource("ControlSoftwareUpdateFunction", SourceLevels.Information);

        /// <summary>
        /// Maps the installer's non-zero exit codes to readable reasons, for example 102 reports
        /// missing administrator privileges; codes not listed are reported by number.
        /// </summary>
        private static readonly Dictionary<int, string> ProtocolMapping =
            new Dictionary<int, string>
            {
                {100, "Cannot install on a non-embedded platform."},
                {101, "Unsupported Windows Embedded version."},
                {102, "Cannot install without administrator privileges."},
                {103, "Unable to configure firewall."}
            };

        /// <summary>
        /// Every progress step and every failure goes through this method as a popup; busy false
        /// with value 0 is the failure state.
        /// </summary>
        public void SetProgressState(bool busy, string caption, int value)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(busy, caption, value));
        }

        public ControlSoftwareUpdateFunction()
            : base(
                "ControlSoftwareUpdate",
                AssignerRegularity.Normal,
                0,
                0,
                DisplayAs.ActionLed,
                null,
                InputValidity.Optional,
                OutputValidity.Mandatory,
                DisplayUnits.On_Off,
                LedColourType.Red,
                true
            )
        {
        }

        /// <summary>
        /// Each input starts a new background thread; a BoolValueEventArgs supplies the restart
        /// flag, and any other value type means true.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            ComPortsTrace.TraceEvent(TraceEventType.Information, 0, "User requested software update.");
            var bgInstallThread = new Thread(UpdateSoftwareThread)
            {
                IsBackground = true,
                Name = "Control Software Update"
            };
            ThreadManager.Add(bgInstallThread);
            // start update thread
            bgInstallThread.Start(
                e is BoolValueEventArgs ? ((BoolValueEventArgs) e).BoolValue : true
                );
        }

        private void UpdateSoftwareThread(object threadParameter)
        {
            ThreadManager.Add();
            // Stays null until the destination path is known, so the finally block deletes only
            // the copy this run made.
            string destFile = null;
            try
            {
                // parameter to thread must be bool
                var restartAfterUpdate = (bool) threadParameter;

                // find drive
                string inFile;
                string fileName;
                // This call scans the removable drives; without a file the update aborts with a
                // message shown to the user.
                if (!ControlSoftwareUpdater.FindUpdateFile(out inFile, out fileName))
                {
                    throw new SoftwareUpdateException("Could not find an update file.");
                }

                // delete any existing software files (there shouldn't be more than one)
                Directory.GetFiles("C:\\PRIRORA\\", ControlSoftwareUpdater.UpdateFileName).ToList()
                    .ForEach(File.Delete);

                // copy file
                SetProgressState(true, "Copying update file", 10);
                destFile = Path.Combine("C:\\PRIRORA\\", fileName);
                File.Copy(inFile, destFile);

                // verify file
                SetProgressState(true, "Verifying update file", 20);
                var consoleVersion = string.Empty;
                // The copy is verified, not the original, so the file checked is the same file
                // that gets installed, and a verification failure throws SoftwareUpdateException.
                ControlSoftwareUpdater.VerifyUpdateFile(destFile, ref consoleVersion);

                // check that we are not updating to the same version
                var myVersionInfo = ProcessUtil.ExecutableVersionInfo;
                // If the running version info is unavailable this check is skipped, and the update
                // proceeds with whatever version verification returned.
                if ((myVersionInfo != null) && (myVersionInfo.FileVersion == consoleVersion))
                {
                    throw new SoftwareUpdateException("Cannot update to the currently running version.");
                }
                ComPortsTrace.TraceEvent(TraceEventType.Information, 0, "Updating with software version " + consoleVersion);

                // install
                SetProgressState(true, "Installing update " + consoleVersion, 30);
                // Blocks until the installer exits and throws on a non-zero exit code, so the
                // progress below is only reached after a successful install.
                RunInstaller(destFile);
                Thread.Sleep(5000);

                SetProgressState(true, "Installing update " + consoleVersion, 70);
                Thread.Sleep(1000);
                SetProgressState(true, "Installing update " + consoleVersion, 80);

                // relinquish handle on update file
                File.Delete(destFile);

                // shutdown console
                if (restartAfterUpdate == true)
                {
                    SetProgressState(false, "Update finished", 100);
                }
                else
                {
                    SetProgressState(true, "Finishing update", 90);
                }
                Thread.Sleep(5000);
                RunRebootScript(SystemFilePaths.ConsoleApplicationInstallRootDir + "v" + consoleVersion + "\\RebootFromHere.cmd");

                Thread.Sleep(10000);                           // 10 seconds should be enough
                SystemStartSequencerClient.Instance.RequestExitAndShutdown();        // restart
            }
            catch (SoftwareUpdateException ex)
            {
                SetProgressState(false, "Update failed: " + ex.Message, 0);
                ComPortsTrace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                SetProgressState(false, "Update failed", 0);
                ComPortsTrace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex);
            }
            finally
            {
                // Cleanup failures are caught so no exception escapes the thread, since an
                // unhandled exception on a thread ends the process.
                try
                {
                    if (destFile != null)
                    {
                        File.Delete(destFile);
                    }
                }
                catch (Exception ex)
                {
                    ComPortsTrace.TraceEvent(TraceEventType.Error, 0,
                        "UpdateSoftwareThread could not delete update file with: {0}", ex.Message);
                }
            }
        }

        /// <exception cref="SoftwareUpdateException"></exception>
        private static void RunInstaller(string wxsFilePath)
        {
            // run installer
            var dir = Path.GetDirectoryName(wxsFilePath);
            if (dir == null)
            {
                throw new SoftwareUpdateException("Missing directory name for installer.");
            }
            using (var install = new Process())
            {
                install.StartInfo.FileName = wxsFilePath;
                install.StartInfo.Arguments = "/S";
                install.StartInfo.WorkingDirectory = dir;
                install.StartInfo.UseShellExecute = false;
                install.StartInfo.CreateNoWindow = true;
                // Process.Start returns false when no new process was started.
                if (!install.Start())
                {
                    throw new SoftwareUpdateException("The installer did not begin successfully.");
                }
                // The exit code can only be read after the process has exited, so the wait comes
                // first.
                install.WaitForExit();
                if (install.ExitCode != 0)
                {
                    string failureMessage;
                    // For example, exit code 103 produces the firewall message, while exit code 5
                    // produces "Error code 5".
                    if (ProtocolMapping.TryGetValue(install.ExitCode, out failureMessage))
                    {
                        throw new SoftwareUpdateException("The installer did not complete successfully. " + failureMessage);
                    }
                    else
                    {
                        throw new SoftwareUpdateException(string.Format("The installer did not complete successfully. Error code {0}", install.ExitCode));
                    }
                }
            }
        }

        /// <summary>
        /// Runs the reboot script with a hidden window, waits for it to finish and throws
        /// SoftwareUpdateException if it fails to start or exits non-zero.
        /// </summary>
        private static void RunRebootScript(string rebootCmdFilePath)
        {
            using (var install = new Process())
            {
                install.StartInfo.FileName = rebootCmdFilePath;
                install.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                if (!install.Start())
                {
                    throw new SoftwareUpdateException("The reboot script did not begin successfully.");
                }
                install.WaitForExit();
                if (install.ExitCode != 0)
                {
                    throw new SoftwareUpdateException(string.Format("The reboot script did not complete successfully. Error code {0}", install.ExitCode));
                }
            }
        }
    }
}
