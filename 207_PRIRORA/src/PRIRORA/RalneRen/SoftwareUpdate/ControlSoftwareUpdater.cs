/*
 * Installs control software from a removable drive. Pressing the ControlSoftwareUpdate switch
 * starts a background thread that finds the first executable matching the family prefix in a ready
 * removable drive's root, copies it into C:\PRIRORA\, checks that its file name carries a
 * four-part version different from the running one, and runs it silently. It then runs the
 * installed version's reboot script and asks the start sequencer to exit and shut down. Progress
 * and failures go to the displays as progress popup values. Failures raised as the private
 * exception show their message, while other exceptions show a generic text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.RalneRen.SoftwareUpdate
{
    public class ControlSoftwareUpdater
    {
        private static readonly SeverityTraceSource Source = new SeverityTraceSource("ControlSoftwareUpdater", SourceLevels.Information);
        /// <summary>
        /// Chosen once in the static constructor from the product family; it is stripped from file
        /// names to leave the version string.
        /// </summary>
        private static readonly string EmbeddedSoftwareExecutableNamePrefix;
        /// <summary>
        /// The prefix followed by "*.exe". It is used both to search removable drives and to purge
        /// old copies from the update directory.
        /// </summary>
        private static readonly string EmbeddedSoftwareExecutableNamePattern;

        /// <summary>
        /// Determines the naming convention for software executables.
        /// </summary>
        private const string LiveUpdateFilePrefix = "PRIRORA_TempestLive_Console_v";

        /// <summary>
        /// Determines the naming convention for software executables.
        /// </summary>
        private const string BroadcastUpdateFilePrefix = "PRIRORA_TempestBroadcast_Console_v";

        /// <summary>
        /// Local folder that receives the copied installer. It must exist, because
        /// Directory.GetFiles throws otherwise and the update fails with the generic message.
        /// </summary>
        private const string UpdateDirectory = @"C:\PRIRORA\";

        static ControlSoftwareUpdater()
        {
            // Live is checked first, so if both flags were set the Live prefix wins. If neither is
            // set, the prefix stays null and the pattern becomes just "*.exe".
            if (Options.Options.IsLiveFamily)
            {
                EmbeddedSoftwareExecutableNamePrefix = LiveUpdateFilePrefix;
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                EmbeddedSoftwareExecutableNamePrefix = BroadcastUpdateFilePrefix;
            }

            EmbeddedSoftwareExecutableNamePattern = EmbeddedSoftwareExecutableNamePrefix + "*.exe";
        }

        public ControlSoftwareUpdater()
        {
            new UpdateFunction();
        }

        /// <summary>
        /// Scans ready removable drives in enumeration order and returns the first matching file
        /// found in a drive root. No match, or an exception anywhere in the scan, gives false with
        /// filePath left null.
        /// </summary>
        public static bool FindSoftwareUpdateOnRemoveableMedia(out string filePath, out string fileName)
        {
            fileName = null;
            filePath = null;

            try
            {
                var driveInfo = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady);

                foreach (var drive in driveInfo)
                {
                    // GetFiles searches only the drive root, not its subfolders. A null from
                    // FirstOrDefault means this drive had no match, so the loop moves on to the
                    // next drive.
                    filePath = Directory.GetFiles(drive.Name, EmbeddedSoftwareExecutableNamePattern).FirstOrDefault();

                    if (filePath != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            fileName = Path.GetFileName(filePath);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Derives the version by removing the prefix from the file name without its extension,
        /// e.g. PRIRORA_TempestLive_Console_v1.2.3.4.exe gives 1.2.3.4. It throws unless the result
        /// has exactly four non-empty dot-separated parts.
        /// </summary>
        public static void GetVersionString(string tempFilePath, out string versionString)
        {
            var fileNameNoExtension = Path.GetFileNameWithoutExtension(tempFilePath);

            if (fileNameNoExtension == null)
            {
                throw new SimpleStringLocalWindowsUpdateException("Malformed file name.");
            }

            versionString = fileNameNoExtension.Replace(EmbeddedSoftwareExecutableNamePrefix, "");

            if (string.IsNullOrWhiteSpace(versionString))
            {
                throw new SimpleStringLocalWindowsUpdateException("Missing version string.");
            }

            // Empty parts are dropped before counting, so 1.2..3 counts three parts and is
            // rejected, while 1.2.3.4. still counts four and passes.
            if (versionString.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries).Length != 4)
            {
                throw new SimpleStringLocalWindowsUpdateException("Bad version string: " + versionString);
            }
        }

        /// <summary>
        /// Switch-type assigner function. Each input launches one update attempt on its own thread.
        /// </summary>
        public sealed class UpdateFunction : AssignerFunction
        {            
            public UpdateFunction()
                : base(@"ControlSoftwareUpdate", AssignerRegularity.PerConsole, 0, 0, 
                DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
            }

            /// <summary>
            /// Starts true and is replaced only by a BoolValueEventArgs input, so inputs of any
            /// other type reuse the previous choice.
            /// </summary>
            private bool _rebootAfter = true;

            /// <summary>
            /// Maps installer exit codes to the text shown after a failed install. Nonzero codes
            /// not listed here are reported by number.
            /// </summary>
            private static readonly Dictionary<int, string> _installerErrorDescriptions = new Dictionary<int, string>
            {
                { 100, "Cannot install on a non-embedded platform." },
                { 101, "Unsupported Windows Embedded version." },
                { 102, "Cannot install without administrator privileges." },
                { 103, "Unable to configure firewall." }
            };

            /// <summary>
            /// Sends the in-progress flag, message and percentage to the displays as a progress
            /// popup. Passing false ends the in-progress state.
            /// </summary>
            public void OutputStatus(bool updateInProgress, string message, int percentageProgress)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(updateInProgress, message, percentageProgress));
            }

            protected override void Input(ValueEventArgs e)
            {
                Source.TraceEvent(TraceEventType.Information, 0, "User requested software update.");

                if (e is BoolValueEventArgs arg)
                {
                    _rebootAfter = arg.BoolValue;
                }

                // The thread is a background thread, so it will not keep the process alive, and it
                // receives this instance as its state argument.
                var thread = new Thread(UpdateSoftwareThread) {IsBackground = true, Name = "Control Software Update"};
                ThreadManager.Add(thread);
                thread.Start(this);
            }

            /// <summary>
            /// Runs every step synchronously and in order. Any exception stops the remaining steps
            /// and reports the failure to the displays and the trace, and the finally block then
            /// removes the copied installer.
            /// </summary>
            private void UpdateSoftwareThread(object state)
            {
                const bool RebootAfter = true;
                ThreadManager.Add();

                string tempFile = null;

                try
                {
                    if (!(state is UpdateFunction func))
                    {
                        throw new SimpleStringLocalWindowsUpdateException("Bad input arguments.");
                    }

                    if (!FindSoftwareUpdateOnRemoveableMedia(out var filePath, out var fileName))
                    {
                        OutputStatus(false, "Could not find an update file.", 0);
                        throw new SimpleStringLocalWindowsUpdateException("Could not find an update file.");
                    }

                    // Delete any/all prior software update archives.
                    Directory.GetFiles(UpdateDirectory, EmbeddedSoftwareExecutableNamePattern).ToList().ForEach(File.Delete);

                    OutputStatus(true, "Copying update file", 10);

                    // File.Copy does not overwrite, so the purge of pattern matches just above
                    // clears any same-named copy left by a previous attempt.
                    tempFile = Path.Combine(UpdateDirectory, fileName);
                    File.Copy(filePath, tempFile);

                    // The version is checked only after copying, so a rejected version leaves the
                    // copy for the finally block to delete.
                    GetVersionString(tempFile, out var versionString);
                    var versionInfo = ProcessUtil.ExecutableVersionInfo;
                    // Compared as plain strings against the running executable's file version.
                    // Missing version info skips this check.
                    if (versionInfo != null && versionInfo.FileVersion == versionString)
                    {
                        throw new SimpleStringLocalWindowsUpdateException("Cannot update to the currently running version.");
                    }

                    Source.TraceEvent(TraceEventType.Information, 0, "Updating with software version " + versionString);

                    OutputStatus(true, "Installing update " + versionString, 30);
                    // Blocks until the installer exits. The fixed sleeps that follow separate the
                    // progress steps.
                    RunInstaller(tempFile);
                    Thread.Sleep(5000);

                    OutputStatus(true, "Installing update " + versionString, 70);
                    Thread.Sleep(1000);

                    OutputStatus(true, "Installing update " + versionString, 80);
                    // Deleted here on success. The finally block's second delete of the same path
                    // does not throw, because File.Delete ignores a missing file.
                    File.Delete(tempFile);

                    var reboot = func._rebootAfter;
                    // With the flag true, the popup closes at 100 percent; with false, it stays
                    // open at 90 percent. The reboot script and the shutdown request below run in
                    // both cases.
                    if (reboot == RebootAfter)
                    {
                        OutputStatus(false, "Update finished", 100);
                    }
                    else
                    {
                        OutputStatus(true, "Finishing update", 90);
                    }

                    Thread.Sleep(5000);

                    RunRebootScript(SystemFilePaths.WinEmbApplicationInstallRootDir + "v" + versionString + @"\RebootFromHere.cmd");

                    // Wait for a bit longer in case the other processes are still shutting down gracefully.
                    Thread.Sleep(10000);

                    SystemStartSequencerClient.Instance.RequestExitAndShutdown();
                }
                catch (SimpleStringLocalWindowsUpdateException ex)
                {
                    // Failures raised by this class carry a message meant for the user, so it is
                    // shown. Other exceptions only reach the trace with their message.
                    OutputStatus(false, "Update failed: " + ex.Message, 0);
                    Source.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex.Message);
                }
                catch (Exception ex)
                {
                    OutputStatus(false, "Update failed", 0);
                    Source.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex.Message);
                }
                finally
                {
                    // A failed cleanup is logged, not rethrown, so it cannot replace the outcome
                    // already reported.
                    try
                    {
                        if (tempFile != null)
                        {
                            File.Delete(tempFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        Source.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread could not delete update file with: {0}", ex.Message);
                    }
                }
            }

            /// <summary>
            /// Runs the copied installer with the /S argument in its own folder and waits for it to
            /// finish. A failed start or a nonzero exit code becomes an exception, e.g. exit code
            /// 102 reports the administrator privileges text and 7 reports Error code 7.
            /// </summary>
            private static void RunInstaller(string temporaryUpdateFile)
            {
                var path = Path.GetDirectoryName(temporaryUpdateFile);
                if (path == null)
                {
                    throw new SimpleStringLocalWindowsUpdateException("Missing directory name for installer.");
                }

                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = temporaryUpdateFile,
                        Arguments = "/S",
                        WorkingDirectory = path,
                        UseShellExecute = false,
                        RedirectStandardOutput = false,
                        RedirectStandardError = false
                    };

                    if (!process.Start())
                    {
                        throw new SimpleStringLocalWindowsUpdateException("The installer did not begin successfully.");
                    }

                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        if (_installerErrorDescriptions.TryGetValue(process.ExitCode, out var description))
                        {
                            throw new SimpleStringLocalWindowsUpdateException(string.Format("The installer did not complete successfully. {0}", description));
                        }

                        throw new SimpleStringLocalWindowsUpdateException(string.Format("The installer did not complete successfully. Error code {0}", process.ExitCode));
                    }
                }
            }

            /// <summary>
            /// Starts the script with a hidden window and waits for it to finish. It throws on a
            /// failed start or a nonzero exit, which keeps the shutdown request from being sent.
            /// </summary>
            private static void RunRebootScript(string updateCommand)
            {
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = updateCommand,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };

                    if (!process.Start())
                    {
                        throw new SimpleStringLocalWindowsUpdateException("The reboot script did not begin successfully.");
                    }

                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new SimpleStringLocalWindowsUpdateException(string.Format("The reboot script did not complete successfully. Error code {0}.", process.ExitCode));
                    }
                }
            }
        }

        /// <summary>
        /// Marks failures whose message can be shown on the displays. The thread's handler treats
        /// it apart from other exceptions.
        /// </summary>
        private sealed class SimpleStringLocalWindowsUpdateException : Exception
        {
            public SimpleStringLocalWindowsUpdateException(string message)
                : base(message)
            {
            }
        }
    }
}
