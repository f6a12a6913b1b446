/*
 * Updates the console software from a self-extracting package on a removable drive, and also
 * declares a hibernation LED function and a version-list settings viewer. The static constructor
 * picks the package-name prefix and the signer-description text for the Live or Broadcast product
 * family. A user action reaches UpdateSoftwareFunction.Input, which starts a background thread.
 * That thread finds the package with FindUpdateFile, copies it under C:\PRIRORA, checks it with
 * VerifyUpdateFile and CheckVersion, runs it silently, runs the new version's reboot script and
 * then asks the start sequencer to exit and shut down. A console command toggles the static
 * verification flag, and failures along the update path are raised as SoftwareUpdateException and
 * shown through the progress popup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// Raised when the software update cannot be completed.
    /// </summary>
    internal sealed class SoftwareUpdateException : Exception
    {
        public SoftwareUpdateException(String message) : base(message)
        {
        }
    }

    /// <summary>
    /// Control software update from a removable drive.
    /// </summary>
    internal class SoftwareUpdater
    {
        /// <summary>
        /// Trace source shared by SoftwareUpdater and its nested function, logging at Information
        /// level.
        /// </summary>
        private static readonly SeverityTraceSource MinTraceSource = new SeverityTraceSource("ControlSoftwareUpdater", SourceLevels.Information);
        /// <summary>
        /// Appended only to InternalFileName, which turns the family prefix into a file search
        /// pattern.
        /// </summary>
        private const String PostFix = "*.exe";
        /// <summary>
        /// The signing tool must exist at this fixed path, otherwise verification through it throws
        /// SoftwareUpdateException.
        /// </summary>
        private const String VerificationToolPath = @"C:\PRIRORA\Utils\signtool.exe";
        /// <summary>
        /// Also searched with InternalFileName so that earlier copies are removed before each
        /// update.
        /// </summary>
        private const String InstallRootDir = @"C:\PRIRORA\";
        
        /// <summary>
        /// Set once by the static constructor: PackageName is the bare file-name prefix,
        /// InternalFileName is the same prefix plus "*.exe", and DescriptionIdentifier is the text
        /// expected in the signer description.
        /// </summary>
        private static readonly string PackageName;
        private static readonly string InternalFileName;
        private static readonly string DescriptionIdentifier;
        private const String VersionIdentfier = "PRIRORA Live Console v";
        private const String InternalFileDesc = "PRIRORA_TempestLive_Console_v";

        private const String BroadcastVersionIdentfier = "PRIRORA System T Console v";
        private const String BroadcastInternalFileDesc = "PRIRORA_TempestBroadcast_Console_v";
        /// <summary>
        /// Static flag read by VerifyUpdateFile and changed only by the UseFileVerification console
        /// command; it is separate from the per-function field of the same name in
        /// UpdateSoftwareFunction.
        /// </summary>
        private static bool _useFileVerification = true;

        static SoftwareUpdater()
        {
            if (Options.Options.IsLiveFamily)
            {
                // For the Live family the prefix becomes PRIRORA_TempestLive_Console_v, and after
                // the append below the search pattern becomes PRIRORA_TempestLive_Console_v*.exe.
                InternalFileName = PackageName = InternalFileDesc;
                DescriptionIdentifier = VersionIdentfier;
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                InternalFileName = PackageName = BroadcastInternalFileDesc;
                DescriptionIdentifier = BroadcastVersionIdentfier;
            }
            else
            {
                // If no family matches, all three fields stay null, and the append below then
                // leaves InternalFileName as "*.exe".
                PriroraAssert.Assert(false, "Unknown product family.");
            }
            InternalFileName += PostFix;
        }

        internal SoftwareUpdater()
        {
            new SoftwareUpdater.UpdateSoftwareFunction();
            AddCommands();
        }

        private void AddCommands()
        {
            // The argument is optional; without it the command only prints the current setting.
            Cmd cmd = new Cmd("UseFileVerification", "Whether to use update file verification before installing updates.", UseFileVerificationCommand,
                new OptionalArgument("UseVerification", "Whether verification should be used."));
            Singleton<Interp>.Instance.FindOrAddLevel("SoftwareUpdate").AddCmd(cmd);
        }

        private void UseFileVerificationCommand(UserArgumentValues args)
        {
            bool newValue;
            // The flag changes only when a boolean value is obtained for the argument, and the
            // current value is printed either way.
            if (args.GetBoolValueForArgment("UseVerification", out newValue))
            {
                _useFileVerification = newValue;
                MinTraceSource.TraceInformation(String.Format("User set use software update file verification to {0}", _useFileVerification));
            }

            Console.WriteLine(String.Format("Use software update file verification: {0}", _useFileVerification));
        }

        /// <summary>
        /// Returns true with selection set to the full path and fileName set to its file name; on
        /// failure it returns false, with both outputs null in most cases.
        /// </summary>
        internal static bool FindUpdateFile(out String selection, out string fileName)
        {
            fileName = null;
            selection = null;

            // Find the first file according to our filter.
            // On failure (for example if there are no drives mapped) just fail.
            try
            {
                // Checks ready removable drives in the order GetDrives returns them and searches
                // only the top directory of each drive root, such as "E:\". Because the query is
                // lazy, the first drive with a match wins and later drives are never searched. An
                // exception on any drive ends the whole search with selection still null.
                selection = DriveInfo.GetDrives()
                    .Where(drive => drive.DriveType == DriveType.Removable && drive.IsReady)
                    // ReSharper disable once AssignNullToNotNullAttribute
                    .Select(c => Directory.GetFiles(c.Name, InternalFileName).FirstOrDefault())
                    .FirstOrDefault(selectedFile => selectedFile != null);
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch (Exception)
            {
            }

            // Check it. If there is anything wrong with the path consider this unsuccessful.
            if (String.IsNullOrWhiteSpace(selection))
            {
                return false;
            }

            fileName = Path.GetFileName(selection);
            if (String.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            return true;
        }

        internal static void VerifyUpdateFile(String selection, ref String currentVersion)
        {
            String fName = Path.GetFileNameWithoutExtension(selection);
            // If the name lacks the prefix, currentVersion keeps the caller's value, which the
            // updater passes as an empty string. CheckVersion then rejects it unless the signtool
            // output supplies a version.
            if (fName.StartsWith(PackageName))
            {
                // Chop off the file name, it only has the version number left.
                currentVersion = fName.Substring(PackageName.Length);
            }

            if (_useFileVerification == false)
            {
                // If file verification is disabled, don't even look if the file is there or anything.
                // This implies that we rely on whatever user permissions Windows checks before allowing the update.
                MinTraceSource.TraceInformation(String.Format("File verification is disabled. Using version number from: {0}", selection));
            }
            else if (Options.Options.IsLiveFamily && currentVersion.Equals("4.7.31.34111"))
            {
                // The certificate this version of Live console was signed with was expired and was replaced.
                // The nex version of signtool.exe does not accept the certificate, so it can't be used.
                // We therefore calculate the MD5 hash manually and compare.
                byte[] hash = new[]
                {
                    (byte) 0x17, (byte) 0xF0, (byte) 0xC2, (byte) 0xE4, (byte) 0x98, (byte) 0x64, (byte) 0xF6, (byte) 0xFA,
                    (byte) 0x5B, (byte) 0xCF, (byte) 0xCB, (byte) 0x9A, (byte) 0x75, (byte) 0x9D, (byte) 0xA2, (byte) 0xEB
                };
                // Only this one Live version takes this branch; with verification on, every other
                // version goes to signtool. Zip pairs the expected bytes with the file's MD5
                // digest, and any mismatched pair throws.
                using (var md5 = MD5.Create())
                {
                    using (Stream fileStream = File.OpenRead(selection))
                    {
                        if (hash.Zip(md5.ComputeHash(fileStream), (expected, actual) => new {expected, actual}).Any(set => set.expected != set.actual))
                        {
                            throw new SoftwareUpdateException("Failed to verify the update file.");
                        }
                    }
                }
            }
            else
            {
                // Verify the signature of the file, get the version information and compare it with the one retreived from the actual filename.
                if (!File.Exists(VerificationToolPath))
                {
                    throw new SoftwareUpdateException("Could not find file verification tool.");
                }
                String stdoutData;
                using (var verificationTool = new Process())
                {
                    // ReSharper disable AssignNullToNotNullAttribute
                    verificationTool.StartInfo.FileName = VerificationToolPath;
                    // Here /pa verifies with the default Authenticode policy, /v gives verbose
                    // output and /d prints the Description line parsed below; the path is quoted
                    // so that spaces survive.
                    verificationTool.StartInfo.Arguments = "verify /pa /v /d \"" + selection + "\"";
                    verificationTool.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    verificationTool.StartInfo.UseShellExecute = false;
                    // Standard output is redirected so the Description line can be read from it.
                    verificationTool.StartInfo.RedirectStandardOutput = true;
                    verificationTool.StartInfo.CreateNoWindow = true;
                    // ReSharper restore AssignNullToNotNullAttribute

                    if (!verificationTool.Start())
                    {
                        throw new SoftwareUpdateException("The verification tool did not begin successfully.");
                    }
                    // Output is read to the end before WaitForExit so the child cannot block on a
                    // full pipe buffer.
                    stdoutData = verificationTool.StandardOutput.ReadToEnd();
                    verificationTool.WaitForExit();
                    // A non-zero exit code means signtool did not accept the file, and the version
                    // is not parsed.
                    if (verificationTool.ExitCode != 0)
                    {
                        throw new SoftwareUpdateException("Failed to verify the update file.");
                    }
                }

                // Set by ParseVerificationOutput once a matching Description line is found, which
                // also ends the loop.
                bool loopStop = false;
                using (var reader = new StringReader(stdoutData))
                {
                    String line;
                    // The stop flag is tested after ReadLine, so one more line is read after a
                    // match but is not parsed.
                    while ((line = reader.ReadLine()) != null && !loopStop)
                    {
                        ParseVerificationOutput(line, ref loopStop, ref currentVersion);
                    }
                }
                // Without a matching description the package is refused, even though its signature
                // verified.
                if (!loopStop)
                {
                    throw new SoftwareUpdateException("Unrecognised update file description.");
                }
            }

            // Runs after all three branches, including when verification is disabled.
            CheckVersion(currentVersion);
        }

        private static void ParseVerificationOutput(String line, ref bool newValue, ref String fileVersion)
        {
            if (line.StartsWith("Description:"))
            {
                string item = line.Substring("Description:".Length).Trim();
                if (item.Contains(DescriptionIdentifier))
                {
                    newValue = true;
                    fileVersion = item.Substring(DescriptionIdentifier.Length);
                }
            }
        }

        /// <summary>
        /// Checks that the version consists of four numeric parts.
        /// </summary>
        /// <param name="version">Version of the update file.</param>
        /// <exception cref="SoftwareUpdateException">The version is missing or not recognised</exception>
        private static void CheckVersion(String version)
        {
            if (String.IsNullOrWhiteSpace(version))
            {
                throw new SoftwareUpdateException("Unknown update file version.");
            }

            // RemoveEmptyEntries drops empty parts, so 4.8..0.1 still gives four sections. Inputs
            // such as 4.8.0 (three parts), 4.8.0.1.2 (five parts) or 4.8.0.b (a part that is not a
            // UInt32) are refused.
            String[] sections = version.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);

            if (sections.Length != 4 || sections.Any(v => !UInt32.TryParse(v, out _)))
            {
                throw new SoftwareUpdateException(String.Format("Unrecognised update file version: {0}", version));
            }
        }

        #region Nested type: UpdateSoftwareFunction

        /// <summary>
        /// Assigner action behind the control software update; each Input starts a new background
        /// update thread, and progress goes to the displays as ProgressPopupValueEventArgs.
        /// </summary>
        public sealed class UpdateSoftwareFunction : AssignerFunction
        {
            /// <summary>
            /// Installer exit codes with known meanings; any other non-zero code is reported by its
            /// number.
            /// </summary>
            private static readonly Dictionary<int, String> ExitCodeToErrorMessage = new Dictionary<int, string>
            {
                {100, "Cannot install on a non-embedded platform."},
                {101, "Unsupported Windows Embedded version."},
                {102, "Cannot install without administrator privileges."},
                {103, "Unable to configure firewall."},
            };

            /// <summary>
            /// Set from the request in Input and read only to choose the final progress message;
            /// VerifyUpdateFile uses the static SoftwareUpdater flag instead.
            /// </summary>
            private bool _useFileVerification = true;

            public UpdateSoftwareFunction() :
                base("ControlSoftwareUpdate", AssignerRegularity.HalfDuplex, 0, 0, DisplayAs.Action, default(ValueEventArgs), 
                     InputValidity.OrdinaryRead, OutputValidity.Valid, DisplayUnits.None, LedColourType.Active, true)
            {
            }

            public void ShowProgress(bool visible, String message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
            }

            protected override void Input(ValueEventArgs e)
            {
                MinTraceSource.TraceEvent(TraceEventType.Information, 0, "User requested software update.");

                // Use verification by default if set is unable to cast.
                // In that case we probably have a dumb GUI...
                var requestedSetting = e as BoolValueEventArgs;
                // Any other value type leaves the field at its earlier value, which starts as
                // true.
                if (requestedSetting != null)
                {
                    _useFileVerification = requestedSetting.BoolValue;
                }

                // The update runs on a background thread so that Input returns at once, and the
                // function instance is passed as the thread argument.
                var updateThread = new Thread(UpdateSoftwareThread)
                {
                    IsBackground = true,
                    Name = "Control Software Update"
                };
                ThreadManager.Add(updateThread);
                updateThread.Start(this);
            }

            /// <summary>
            /// Runs the whole update. The message of a SoftwareUpdateException is shown to the
            /// user, while other exceptions show only a generic failure and put the details in the
            /// trace; the copied package is deleted in every case.
            /// </summary>
            private void UpdateSoftwareThread(object data)
            {
                // Compared with the per-function flag to choose between the 100 percent message
                // and the 90 percent message.
                const bool newValueWasPositive = true;
                ThreadManager.Add();

                String exeFile = null;
                try
                {
                    // Make sure we are called as we expect.
                    var function = data as UpdateSoftwareFunction;
                    if (function == null)
                    {
                        throw new SoftwareUpdateException("Bad input arguments.");
                    }

                    // Find the self-extracting executable.
                    String selection;
                    String fileName;
                    if (!FindUpdateFile(out selection, out fileName))
                    {
                        throw new SoftwareUpdateException("Could not find an update file.");
                    }

                    // Remove anything in C:\PRIRORA that matches the file name.
                    Directory.GetFiles(InstallRootDir, InternalFileName).ToList().ForEach(File.Delete);

                    // Copy the file to C:\PRIRORA so we don't do the running from USB-thumb drive.
                    ShowProgress(true, "Copying update file", 10);
                    // File.Copy does not overwrite, so the removal of old copies just before is
                    // needed for a repeated update to succeed.
                    exeFile = Path.Combine(InstallRootDir, fileName);
                    File.Copy(selection, exeFile);

                    // Verify the updater, get proper filename/version information
                    ShowProgress(true, "Verifying update file", 20);
                    String versionString = String.Empty;
                    VerifyUpdateFile(exeFile, ref versionString);

                    // Make sure not to update to the version that is already installed.
                    FileVersionInfo versionInfo = ProcessUtil.ExecutableVersionInfo;
                    if (versionInfo != null && versionInfo.FileVersion == versionString)
                    {
                        throw new SoftwareUpdateException("Cannot update to the currently running version.");
                    }

                    // Execute it, since the file seems alright so far.
                    MinTraceSource.TraceEvent(TraceEventType.Information, 0, "Updating with software version " + versionString);
                    ShowProgress(true, "Installing update " + versionString, 30);
                    // Blocks until the installer exits; a non-zero code throws and skips the
                    // reboot and shutdown.
                    RunInstaller(exeFile);

                    // Display a fake progress indicator
                    Thread.Sleep(5000);
                    ShowProgress(true, "Installing update " + versionString, 70);
                    Thread.Sleep(1000);
                    ShowProgress(true, "Installing update " + versionString, 80);

                    // Deleted here after a successful install; the finally block deletes again,
                    // which does nothing once the file is gone.
                    File.Delete(exeFile);
                    if (function._useFileVerification == newValueWasPositive)
                    {
                        ShowProgress(false, "Update finished", 100);
                    }
                    else
                    {
                        // We didn't verify the updater file so we cannot know for sure if the installation completed.
                        ShowProgress(true, "Finishing update", 90);
                    }

                    // Display a fake progress indicator and wait for installers.
                    Thread.Sleep(5000);

                    RunRebootScript(SystemFilePaths.ConsoleApplicationInstallRootDir + "v" + versionString + "\\RebootFromHere.cmd");
                    Thread.Sleep(10000);

                    // Shutdown/Exit. We are on a remote thread so no need to async invoke.
                    SystemStartSequencerClient sssc = SystemStartSequencerClient.Instance;
                    // Reached only when the installer and the reboot script have both exited with
                    // code 0.
                    sssc.RequestExitAndShutdown();
                }
                catch (SoftwareUpdateException ex)
                {
                    ShowProgress(false, "Update failed: " + ex.Message, 0);
                    MinTraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex.Message);
                }
                catch (Exception ex)
                {
                    ShowProgress(false, "Update failed", 0);
                    MinTraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex);
                }
                finally
                {
                    // Delete the temporary file in case anything happens. Usually something has already happened though.
                    try
                    {
                        // exeFile is still null if the failure came before the destination path
                        // was built, and nothing is deleted then.
                        if(exeFile != null)
                        {
                            File.Delete(exeFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is only logged, so it cannot change the outcome already
                        // reported.
                        MinTraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread could not delete update file with: {0}", ex.Message);
                    }
                }   
            }
            
            /// <summary>
            /// Runs the package with /S and its own folder as the working directory, then waits for
            /// it to finish.
            /// </summary>
            private static void RunInstaller(String filePath)
            {
                String workingDir = Path.GetDirectoryName(filePath);
                // Path.GetDirectoryName returns null for a root path.
                if (workingDir == null)
                {
                    throw new SoftwareUpdateException("Missing directory name for installer.");
                }

                using (var installer = new Process())
                {
                    installer.StartInfo.FileName = filePath;
                    installer.StartInfo.Arguments = "/S";
                    installer.StartInfo.WorkingDirectory = workingDir;
                    installer.StartInfo.UseShellExecute = false;
                    installer.StartInfo.CreateNoWindow = true;

                    if (!installer.Start())
                    {
                        throw new SoftwareUpdateException("The installer did not begin successfully.");
                    }
                    // Wait for all files being copied/installed.
                    installer.WaitForExit();
                    if (installer.ExitCode != 0)
                    {
                        String errorMessage;
                        // Example: exit code 102 gives "The installer did not complete
                        // successfully. Cannot install without administrator privileges.", while
                        // code 5 gives "... Error code 5".
                        if (ExitCodeToErrorMessage.TryGetValue(installer.ExitCode, out errorMessage))
                        {
                            throw new SoftwareUpdateException(String.Format("The installer did not complete successfully. {0}", errorMessage));
                        }

                        throw new SoftwareUpdateException(String.Format("The installer did not complete successfully. Error code {0}", installer.ExitCode));
                    }
                }
            }

            /// <summary>
            /// Runs the script with a hidden window and waits for it. A non-zero exit code throws,
            /// which the thread reports as a failed update even though the installer has already
            /// succeeded.
            /// </summary>
            private static void RunRebootScript(String filePath)
            {
                using (var rebootScript = new Process())
                {
                    rebootScript.StartInfo.FileName = filePath;
                    rebootScript.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    if (!rebootScript.Start())
                    {
                        throw new SoftwareUpdateException("The reboot script did not begin successfully.");
                    }
                    // Wait for all files being copied/installed.
                    rebootScript.WaitForExit();
                    if (rebootScript.ExitCode != 0)
                    {
                        throw new SoftwareUpdateException(String.Format("The reboot script did not complete successfully. Error code {0}", rebootScript.ExitCode));
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Read-only LED function bound to LedStatus.Hibernation and labelled with three legend texts
    /// of increasing length.
    /// </summary>
    internal class HibernationEnabledLedFunction : ReadonlyLedAssignerFunction
    {
        public HibernationEnabledLedFunction(String functionName, AssignerRegularity setType, int boardType, int cardType)
            : base(functionName, setType, boardType, cardType, LedStatus.Hibernation, default(string[]), default(LedColourType))
        {
            AddLegends(new[] {"Hibr", "HibEnb", "Hibernation Enabled"});
        }
    }
}

namespace PRIRORA.RalneRen.SettingsViewer
{
    public class VersionListSettingViewer : FunctionViewerControl
    {
        public VersionListSettingViewer(NetworkFunctionId assignerFunctionId, ValueEventArgs defaultValue = null)
            : base(assignerFunctionId, defaultValue)
        {
        }
    
        /// <summary>
        /// Null when no value is held or when the value is not a VersionListValueEventArgs.
        /// </summary>
        public VersionListValueEventArgs VersionList
        {
            get { return Value as VersionListValueEventArgs; }
        }
    }
}
