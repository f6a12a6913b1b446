/*
 * Runs a user-requested software update on a background thread. It finds an installer on a
 * removable drive, copies it locally, verifies it and reads its version, then runs it, the reboot
 * script and a shutdown request. ControlSoftwareUpdateFunction drives that sequence and sends
 * progress to displays. DeviceDictionaryEditorSerializer supplies the file search, the signature
 * and version checks, and a console command that toggles verification. That toggle is a shared
 * static, so a change applies to the next run. The family-specific prefixes are fixed by the
 * static constructor on first use, and both the search pattern and the version parsing depend on
 * them.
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
using PRIRORA.RalneRen.Platform.SoftwareUpdate;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;


namespace PRIRORA.RalneRen.Platform
{
    /// <summary>
    /// Input only starts a worker thread and returns; every later step and its progress or failure
    /// report happens on that thread.
    /// </summary>
    internal sealed class ControlSoftwareUpdateFunction : AssignerFunction
    {
        public ControlSoftwareUpdateFunction()
            :
                base("ControlSoftwareUpdate",
                     AssignerRegularity.AsyncAlways,
                     0, 0,
                     DisplayAs.ProgressPopup,
                     null,
                     InputValidity.Bool, OutputValidity.Bool,
                     DisplayUnits.Text, LedColourType.Grayscale, true)
        {
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ControlSoftwareUpdateFunction", SourceLevels.Information);

        /// <summary>
        /// Installer exit codes with readable text: exit code 102 gives the
        /// administrator-privileges message, while an unlisted code such as 5 is reported as "Error
        /// code 5".
        /// </summary>
        private static readonly Dictionary<int, string> ErrorMessages = new Dictionary<int, string>
        {
            { 100, "Cannot install on a non-embedded platform." },
            { 101, "Unsupported Windows Embedded version." },
            { 102, "Cannot install without administrator privileges." },
            { 103, "Unable to configure firewall." }
        };

        // Send progress information to displays.
        public void SendProgress(bool inProgress, string description, int progressPercentage)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, description, progressPercentage));
        }

        protected override void Input(ValueEventArgs e)
        {
            Log.TraceEvent(TraceEventType.Information, 0, @"User requested software update.");

            var updateThread = new Thread(UpdateSoftwareThread) {IsBackground = true, Name = @"Control Software Update"};
            ThreadManager.Add(updateThread);
            var boolArgs = e as BoolValueEventArgs;
            // Any non-bool input counts as true, which ends the run with a closed "finished"
            // popup; an explicit false leaves the popup in progress at 90% until shutdown.
            bool reportFinished = boolArgs != null ? boolArgs.BoolValue : true;
            updateThread.Start(reportFinished);
        }

        private void UpdateSoftwareThread(object reportFinishedArgument)
        {
            bool finishedValue = true;
            ThreadManager.Add();

            // Declared outside the try so the finally block can remove the local copy whichever
            // step failed; it stays null until a file was found.
            string updaterDestinationFile = null;

            try
            {
                bool reportFinished = (bool)reportFinishedArgument;

                string rebootScriptPath;

                if (!DeviceDictionaryEditorSerializer.TryFindUpdateFile(out var updateFilePath, out var updateFilename))
                {
                    throw new SoftwareUpdateException(@"Could not find an update file.");
                }

                // Old installers matching the family pattern are cleared first, because File.Copy
                // without overwrite throws if a file of the same name exists.
                Directory.GetFiles(@"C:\PRIRORA\", DeviceDictionaryEditorSerializer.UpdateFileSearchPattern).ToList().ForEach(File.Delete);

                SendProgress(true, @"Copying update file", 10);

                updaterDestinationFile = Path.Combine(@"C:\PRIRORA\", updateFilename);
                File.Copy(updateFilePath, updaterDestinationFile);

                SendProgress(true, @"Verifying update file", 20);

                string updateVersion = string.Empty;
                // Fills updateVersion or throws. The empty start value means a name without the
                // family prefix fails validation unless the signature description supplies a
                // version.
                DeviceDictionaryEditorSerializer.VerifyUpdateFile(updaterDestinationFile, ref updateVersion);

                FileVersionInfo runningVersionInfo = ProcessUtil.ExecutableVersionInfo;
                if (runningVersionInfo != null && runningVersionInfo.FileVersion == updateVersion)
                {
                    throw new SoftwareUpdateException(@"Cannot update to the currently running version.");
                }

                Log.TraceEvent(TraceEventType.Information, 0, @"Updating with software version " + updateVersion);
                SendProgress(true, @"Installing update " + updateVersion, 30);

                RunInstaller(updaterDestinationFile);

                // RunInstaller has already waited for the installer to exit; these sleeps only
                // space out the progress reports.
                Thread.Sleep(5000);

                SendProgress(true, @"Installing update " + updateVersion, 70);

                Thread.Sleep(1000);

                SendProgress(true, @"Installing update " + updateVersion, 80);

                // The finally block deletes again, which does no harm because File.Delete does not
                // throw for an absent file.
                File.Delete(updaterDestinationFile);

                if (reportFinished == finishedValue)
                {
                    SendProgress(false, @"Update finished", 100);

                }
                else
                {
                    SendProgress(true, @"Finishing update", 90);
                }

                Thread.Sleep(5000);

                rebootScriptPath = SystemFilePaths.WinEmbApplicationInstallRootDir + @"v" + updateVersion + @"\RebootFromHere.cmd";

                RunRebootScript(rebootScriptPath);

                Thread.Sleep(10000);
                // Reached only if the reboot script exited with 0; otherwise the thrown exception
                // skips shutdown.
                SystemStartSequencerClientLib.SystemStartSequencerClient.Instance.RequestExitAndShutdown();
            }
            catch (SoftwareUpdateException sue)
            {
                // SoftwareUpdateException messages are written for the user and shown in the
                // popup; other exceptions show generic text and log the full exception.
                SendProgress(false, @"Update failed: " + sue.Message, 0);
                Log.TraceEvent(TraceEventType.Error, 0, @"UpdateSoftwareThread failed with: {0}", sue.Message);
            }
            catch (Exception e)
            {
                SendProgress(false, @"Update failed", 0);
                Log.TraceEvent(TraceEventType.Error, 0, @"UpdateSoftwareThread failed with: {0}", e);
            }
            finally
            {
                // A cleanup error is only logged, so it cannot replace the result already
                // reported.
                try
                {
                    if (updaterDestinationFile != null) File.Delete(updaterDestinationFile);
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, @"UpdateSoftwareThread could not delete update file with: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Starts the copied installer with /S from its own folder with no window and blocks until
        /// it exits; a non-zero exit code throws.
        /// </summary>
        private static void RunInstaller(string updaterDestinationFile)
        {
            string baseDirectory = Path.GetDirectoryName(updaterDestinationFile);

            if (baseDirectory == null)
            {
                throw new SoftwareUpdateException(@"Missing directory name for installer.");
            }

            using (var process = new Process())
            {
                process.StartInfo.FileName = updaterDestinationFile;
                process.StartInfo.Arguments = @"/S";
                process.StartInfo.WorkingDirectory = baseDirectory;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                if (!process.Start())
                {
                    throw new SoftwareUpdateException(@"The installer did not begin successfully.");
                }
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    string entry;
                    if (ErrorMessages.TryGetValue(process.ExitCode, out entry))
                        throw new SoftwareUpdateException(string.Format(@"The installer did not complete successfully. {0}", entry));
                    else
                        throw new SoftwareUpdateException(string.Format(@"The installer did not complete successfully. Error code {0}", process.ExitCode));
                }
            }
        }

        /// <summary>
        /// Blocks until the script exits; a start failure or non-zero exit throws, which the update
        /// thread reports as a failed update.
        /// </summary>
        private static void RunRebootScript(string rebootScriptPath)
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = rebootScriptPath;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                if (!process.Start())
                {
                    throw new SoftwareUpdateException(@"The reboot script did not begin successfully.");
                }
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new SoftwareUpdateException(string.Format(@"The reboot script did not complete successfully. Error code {0}", process.ExitCode));
                }
            }
        }
    }

    /// <summary>
    /// Update-file rules for the current product family, plus a constructor that creates both
    /// update functions and registers the verification command; the created instances are not
    /// stored here.
    /// </summary>
    internal class DeviceDictionaryEditorSerializer
    {
        #region Fields

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ControlSoftwareUpdater", SourceLevels.Information);

        /// <summary>
        /// The file prefix is matched against installer names, the description prefix against the
        /// signed description.
        /// </summary>
        private static readonly string updaterFilePrefix;
        private static readonly string updaterDescriptionPrefix;

        /// <summary>
        /// File prefix plus *.exe; used both to find installers on removable drives and to clear
        /// old local copies.
        /// </summary>
        internal static readonly string UpdateFileSearchPattern;

        // Prefix before version in the update file name.
        private const string PriroraTempestLiveSoftwareUpdaterFilePrefix = @"PRIRORA_TempestLive_Console_v";

        // Prefix before version in the signed update file description.
        private const string PriroraTempestLiveSoftwareUpdaterDescriptionPrefix = @"PRIRORA Live Console v";

        // Prefix before version in the update file name.
        private const string PriroraTempestBroadcastSoftwareUpdaterFilePrefix = @"PRIRORA_TempestBroadcast_Console_v";

        // Prefix before version in the signed update file description.
        private const string PriroraTempestBroadcastSoftwareUpdaterDescriptionPrefix = @"PRIRORA System T Console v";

        /// <summary>
        /// When false, the version comes from the file name alone and no signature check runs.
        /// </summary>
        private static bool useUpdateFileVerification = true;

        #endregion

        static DeviceDictionaryEditorSerializer()
        {
            if (Options.Options.IsLiveFamily)
            {
                updaterFilePrefix = PriroraTempestLiveSoftwareUpdaterFilePrefix;
                updaterDescriptionPrefix = PriroraTempestLiveSoftwareUpdaterDescriptionPrefix;
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                updaterFilePrefix = PriroraTempestBroadcastSoftwareUpdaterFilePrefix;
                updaterDescriptionPrefix = PriroraTempestBroadcastSoftwareUpdaterDescriptionPrefix;
            }
            else
            {
                PriroraAssert.Assert(false, @"Unknown product family.");
            }
            UpdateFileSearchPattern = updaterFilePrefix + @"*.exe";
        }

        internal DeviceDictionaryEditorSerializer()
        {
            new ControlSoftwareUpdateFunction();
            new ControlSoftwareVersionListFunction();
            RegisterCommands();
        }

        private void RegisterCommands()
        {
            // The argument is optional, so calling the command bare just prints the current
            // setting.
            Singleton<Interp>.Instance.FindOrAddLevel(@"SoftwareUpdate").AddCmd(
                new Cmd(@"UseFileVerification", @"Whether to use update file verification before installing updates.",
                    OnUseFileVerificationCommand, new OptionalArgument(@"UseVerification", @"Whether verification should be used.")));
        }

        private void OnUseFileVerificationCommand(UserArgumentValues args)
        {
            // Only a parsable bool changes the flag; the current value is printed either way.
            if (args.GetBoolValueForArgument(@"UseVerification", out bool useFileVerification))
            {
                useUpdateFileVerification = useFileVerification;
                Log.TraceInformation(string.Format(@"User set use software update file verification to {0}", useUpdateFileVerification));
            }

            Console.WriteLine(string.Format(@"Use software update file verification: {0}", useUpdateFileVerification));
        }

        /// <summary>
        /// Takes the first match in the root of each ready removable drive, in GetDrives order;
        /// drives without a match give null and are passed over. Any exception, such as a drive
        /// going away mid-scan, returns false with both outputs null.
        /// </summary>
        internal static bool TryFindUpdateFile(out string updateFilePath, out string updateFilename)
        {
            updateFilename = null;
            updateFilePath = null;
            try
            {

                foreach (string filePath in DriveInfo.GetDrives().Where(driveInfo => driveInfo.DriveType == DriveType.Removable && driveInfo.IsReady).Select(driveInfo => Directory.GetFiles(driveInfo.Name, UpdateFileSearchPattern).FirstOrDefault()))
                {
                    updateFilePath = filePath;
                    if (updateFilePath != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(updateFilePath))
            {
                return false;
            }

            updateFilename = Path.GetFileName(updateFilePath);
            if (string.IsNullOrWhiteSpace(updateFilename))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A file named with the family prefix followed by 1.2.3.4.exe first yields version
        /// 1.2.3.4. The signature path then replaces it with the version from the signed
        /// description. Every path ends with the format check.
        /// </summary>
        internal static void VerifyUpdateFile(string updateFilePath, ref string updateVersion)
        {
            string currentFilename = Path.GetFileNameWithoutExtension(updateFilePath);
            if (currentFilename.StartsWith(updaterFilePrefix))
            {
                updateVersion = currentFilename.Substring(updaterFilePrefix.Length);
            }

            // With verification off, the file-name version stands and only its format is checked.
            if (!useUpdateFileVerification)
            {
                Log.TraceInformation(@"File verification is disabled. Using version number from: "+ updateFilePath);
            }
            else if (Options.Options.IsLiveFamily && updateVersion.Equals("4.7.31.34111"))
            {
                // For this one Live version the file's MD5 digest is compared byte by byte with
                // this table instead of running the signing tool; any differing byte throws.
                var hash = new byte[] { 0x17, 0xF0, 0xC2, 0xE4, 0x98, 0x64, 0xF6, 0xFA, 0x5B, 0xCF, 0xCB, 0x9A, 0x75, 0x9D, 0xA2, 0xEB };
                using (var md5 = System.Security.Cryptography.MD5.Create())
                using (var stream = File.OpenRead(updateFilePath))
                    foreach (var pair in md5.ComputeHash(stream).Zip(hash, (A, B) => new { A, B }))
                        if (pair.A != pair.B)
                            throw new SoftwareUpdateException(@"Failed to verify the update file.");
            }
            else
            {
                // Without the verification tool no signed update can be accepted.
                if (!File.Exists(@"C:\PRIRORA\Utils\signtool.exe"))
                {
                    throw new SoftwareUpdateException(@"Could not find file verification tool.");
                }

                string output;
                bool descriptionFound;

                using (var process = new Process())
                {
                    process.StartInfo.FileName = @"C:\PRIRORA\Utils\signtool.exe";
                    // Quoting keeps a path with spaces as one argument; the verbose output carries
                    // the description line parsed below.
                    process.StartInfo.Arguments = @"verify /pa /v /d """ + updateFilePath + @"""";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.CreateNoWindow = true;

                    if (!process.Start())
                    {
                        throw new SoftwareUpdateException(@"The verification tool did not begin successfully.");
                    }

                    // Reading output to the end before WaitForExit keeps the tool from blocking on
                    // a full output pipe.
                    output = process.StandardOutput.ReadToEnd();

                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new SoftwareUpdateException(@"Failed to verify the update file.");
                    }
                }

                {
                    descriptionFound = false;
                    using (var outputStringReader = new StringReader(output))
                    {
                        // Stops after the first matching line, so a later description line cannot
                        // change the version.
                        for (string lineFromOutput = outputStringReader.ReadLine(); lineFromOutput != null && !descriptionFound; lineFromOutput = outputStringReader.ReadLine())
                        {
                            ParseDescriptionLine(lineFromOutput, ref descriptionFound, ref updateVersion);
                        }
                    }

                    // A valid signature whose description lacks this family's prefix is still
                    // rejected.
                    if (!descriptionFound)
                    {
                        throw new SoftwareUpdateException(@"Unrecognised update file description.");
                    }
                }
            }

            ValidateUpdateVersion(updateVersion);
        }

        private static void ParseDescriptionLine(string lineFromOutput, ref bool descriptionFound, ref string updateVersion)
        {

            const string DescriptionHeader = @"Description:";

            if (lineFromOutput.StartsWith(DescriptionHeader))
            {
                string description = lineFromOutput.Substring(DescriptionHeader.Length).Trim();

                if (description.Contains(updaterDescriptionPrefix))
                {
                    descriptionFound = true;
                    updateVersion = description.Substring(description.IndexOf(updaterDescriptionPrefix, StringComparison.Ordinal) + updaterDescriptionPrefix.Length);
                }
            }
        }

        private static void ValidateUpdateVersion(string updateVersion)
        {

            if (string.IsNullOrWhiteSpace(updateVersion))
            {
                throw new SoftwareUpdateException(@"Unknown update file version.");
            }

            string[] updateVersionSections = updateVersion.Split(new [] {'.'}, StringSplitOptions.RemoveEmptyEntries);

            if (updateVersionSections.Length != 4 || updateVersionSections.Any(section => !uint.TryParse(section, out _)))
            {
                throw new SoftwareUpdateException(@"Unrecognised update file version: " + updateVersion);
            }
        }
    }
}
