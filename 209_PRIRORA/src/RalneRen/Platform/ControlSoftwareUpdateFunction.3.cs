/*
 * Lets a user start a manual software update: Input hands the work to a background thread, which
 * finds an installer on a removable drive through ControlSoftwareUpdater, clears older installers
 * from the local folder, then copies, verifies and silently runs the new one. After installing, it
 * runs the new version's reboot script and asks the application to exit and shut down. The steps
 * must run in this order because each relies on the one before, and verification supplies the
 * version that names the reboot script's folder. Each stage is reported to displays through
 * ReportProgress, and any exception ends the thread with a failure report and deletion of the
 * local copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SoftwareUpdate;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform
{
    /// <summary>
    /// The component that allows users to manually update the software.
    /// </summary>
    internal sealed class ControlSoftwareUpdateFunction: AssignerFunction
    {
        public ControlSoftwareUpdateFunction()
            : base("ControlSoftwareUpdate", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsUpdateProgress, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ControlSoftwareUpdateFunction", SourceLevels.Information);

        /// <summary>
        /// Maps known installer exit codes to readable reasons; any other nonzero code is reported
        /// by its number instead (see Update).
        /// </summary>
        private static readonly Dictionary<int, String> s_setupExitCodes = new Dictionary<int, String>()
        {
            { 100, "Cannot install on a non-embedded platform." },
            { 101, "Unsupported Windows Embedded version." },
            { 102, "Cannot install without administrator privileges." },
            { 103, "Unable to configure firewall." },
        };

        public void ReportProgress(bool bOk, string strMessage, int percent)
        {
            // Each step is pushed to displays as a popup value; bOk false marks either a failure
            // (percent 0) or the final "Update finished" report at 100.
            SendToDisplays(new ProgressPopupValueEventArgs(bOk, strMessage, percent));
        }

        /// <summary>
        /// Component interface trigger.  Used to control software update.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "User requested software update.");

            // Do the work in a separate thread so we don't block the caller.
            var thread = new Thread(UpdateSoftwareThread)
                         {
                             IsBackground = true,
                             Name = "Control Software Update",
                         };

            ThreadManager.Add(thread);
            // The thread argument is the reboot-after-update flag: a BoolValueEventArgs supplies
            // its own value, and any other kind of input defaults to true.
            thread.Start(e is BoolValueEventArgs ? ((BoolValueEventArgs)e).BoolValue : true /* RebootAfterUpdate */);
        }

        private void UpdateSoftwareThread(object objParamRebootAfterUpdate)
        {
            ThreadManager.Add();

            // Declared outside the try so the finally block can delete the local copy; it stays
            // null until the copy path is set, so a failure before that point deletes nothing.
            string updateFilePath = null;
            try
            {
                bool bParamRebootAfterUpdate = (bool)objParamRebootAfterUpdate;

                // Locate the update file.
                string strAbsoluteFilePath;
                string strFileName;
                // A false result covers no ready removable drive, no matching file, or an error
                // during the search; all of these end here as the same reported failure.
                if (!ControlSoftwareUpdater.FindUpdateFile(out strAbsoluteFilePath, out strFileName))
                {
                    throw new SoftwareUpdateException("Could not find an update file.");
                }

                // Remove old update files from C:\PRIRORA.
                var oldFiles = Directory.GetFiles(@"C:\PRIRORA\", ControlSoftwareUpdater.UpdatePattern).ToList();
                // Deletes every earlier installer matching the same product pattern in the local
                // folder, so the File.Copy below, which does not overwrite, cannot fail on a
                // leftover file with the same name.
                oldFiles.ForEach(File.Delete);

                // Copy update file locally.
                ReportProgress(true, "Copying update file", 10);
                updateFilePath = Path.Combine(@"C:\PRIRORA\", strFileName);
                File.Copy(strAbsoluteFilePath, updateFilePath);

                // Verify update file.
                ReportProgress(true, "Verifying update file", 20);
                String updateVersion = String.Empty;
                ControlSoftwareUpdater.VerifyUpdateFile(updateFilePath, ref updateVersion);
                if (ProcessUtil.ExecutableVersionInfo != null && String.Equals(ProcessUtil.ExecutableVersionInfo.FileVersion, updateVersion))
                {
                    throw new SoftwareUpdateException("Cannot update to the currently running version.");
                }

                s_trace.TraceEvent(TraceEventType.Information, 0, "Updating with software version " + updateVersion);

                // Run the update file.
                ReportProgress(true, "Installing update " + updateVersion, 30);
                // Update blocks until the installer exits and throws on a nonzero exit code, so
                // the progress reports after it only appear for a successful install; the sleeps
                // in between are fixed pauses.
                Update(updateFilePath);
                Thread.Sleep(5000);
                ReportProgress(true, "Installing update " + updateVersion, 70);
                Thread.Sleep(1000);
                ReportProgress(true, "Installing update " + updateVersion, 80);
                File.Delete(updateFilePath);
                // With a reboot expected, the last report is flagged not-ok at 100 percent;
                // otherwise it stays at 90 percent. Both branches then go on to the reboot script.
                if (bParamRebootAfterUpdate)
                {
                    ReportProgress(false, "Update finished", 100);
                }
                else
                {
                    ReportProgress(true, "Finishing update", 90);
                }

                Thread.Sleep(5000);

                ExecuteReboot(SystemFilePaths.WinEmbApplicationInstallRootDir + "v" + updateVersion + @"\RebootFromHere.cmd");

                Thread.Sleep(10000);

                // Exit application so the reboot can complete.
                SystemStartSequencerClient.Instance.RequestExitAndShutdown();
            }
            catch (SoftwareUpdateException ex)
            {
                // A reason was given for the problem.
                ReportProgress(false, "Update failed: " + ex.Message, 0);
                // SoftwareUpdateException messages are written for users and shown in the popup;
                // other exceptions get a generic popup, and their full details go only to the
                // trace.
                s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                ReportProgress(false, "Update failed", 0);
                s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex);
            }
            finally
            {
                // The delete has its own try so that a failure here is only traced and never
                // escapes the thread.
                try
                {
                    if (updateFilePath != null)
                    {
                        // Delete update file local copy.
                        File.Delete(updateFilePath);
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread could not delete update file with: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs the installer silently with "/S" from its own folder and waits for it. Exit code 0
        /// is success, 100 to 103 add the matching reason from s_setupExitCodes, and any other code
        /// is quoted, e.g. 5 gives "The installer did not complete successfully. Error code 5".
        /// </summary>
        private static void Update(string strAbsoluteFilePath)
        {
            string workingDir = Path.GetDirectoryName(strAbsoluteFilePath);
            // GetDirectoryName returns null for a root path, which leaves no working directory for
            // the installer.
            if (workingDir == null) { throw new SoftwareUpdateException("Missing directory name for installer."); }

            using (var activity = new Process())
            {
                activity.StartInfo.FileName = strAbsoluteFilePath;
                activity.StartInfo.Arguments = "/S";
                activity.StartInfo.WorkingDirectory = workingDir;
                activity.StartInfo.UseShellExecute = false;
                activity.StartInfo.CreateNoWindow = true;

                // A false return is turned into a user-readable reason; exceptions thrown by Start
                // itself reach the thread's general catch instead.
                if (!activity.Start())
                {
                    throw new SoftwareUpdateException("The installer did not begin successfully.");
                }

                activity.WaitForExit();

                if (activity.ExitCode != 0)
                {
                    String setupFailReason;
                    if(s_setupExitCodes.TryGetValue(activity.ExitCode, out setupFailReason))
                    {
                        throw new SoftwareUpdateException("The installer did not complete successfully. " + setupFailReason);
                    }
                    else
                    {
                        throw new SoftwareUpdateException(String.Format("The installer did not complete successfully. Error code {0}", activity.ExitCode));
                    }
                }
            }
        }

        /// <summary>
        /// Waits for specified process 'reboots from here' to complete 
        /// </summary>
        private static void ExecuteReboot(string strLocalUpdateFileName )
        {
            // Runs the reboot script with a hidden window and waits for it; a nonzero exit code
            // throws, which skips the exit-and-shutdown request in UpdateSoftwareThread and
            // reports the failure.
            using (var activity = new Process())
            {
                    activity.StartInfo.FileName = strLocalUpdateFileName;
                    activity.StartInfo.WindowStyle = ProcessWindowStyle.Hidden; 

                if (!activity.Start())
                {
                    throw new SoftwareUpdateException("The reboot script did not begin successfully.");
                }

                activity.WaitForExit();

                if (activity.ExitCode != 0)
                {
                        throw new SoftwareUpdateException(String.Format("The reboot script did not complete successfully. Error code {0}", activity.ExitCode));
                }
            }
        }
    }
}
