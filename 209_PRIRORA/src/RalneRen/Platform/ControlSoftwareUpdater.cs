/*
 * Finds and checks software update installers for the update function. The static constructor
 * picks a file-name prefix and a description prefix from the product family and builds the search
 * pattern from them. FindUpdateFile takes the first matching installer on a ready removable drive,
 * and VerifyUpdateFile then reads a version from the file name. It checks the file either against
 * a fixed MD5 table for one version or with an external signing tool whose Description output
 * supplies the version, and in every case it requires four numeric parts. A console command can
 * turn verification off, and creating an instance builds the update and version-list functions and
 * registers that command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Options;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using PRIRORA.RalneRen.Platform.SoftwareUpdate;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform
{
    /// <summary>
    /// Logic for controlling the update of software.
    /// </summary>
    internal class ControlSoftwareUpdater
    {
        private static readonly SeverityTraceSource s_trace;
        private static readonly string s_strProductName;
        private static readonly string s_updateFileVersionPrefix;
        /// <summary>
        /// Pattern of product prefix plus "*.exe", shared by the drive search here and the
        /// old-installer cleanup in ControlSoftwareUpdateFunction.
        /// </summary>
        internal static readonly string UpdatePattern;

        private const string LiveProductName = "PRIRORA_TempestLive_Console_v";
        private const string LiveVersionPrefix = "PRIRORA Live Console v";
        private const string BroadcastProductName = "PRIRORA_TempestBroadcast_Console_v";
        private const string BroadcastVersionPrefix = "PRIRORA System T Console v";

        /// <summary>
        /// Static, so one setting applies to the whole process; it starts as true and only the
        /// UseFileVerification command changes it.
        /// </summary>
        private static bool m_bUseFileVerification;

        private readonly ControlSoftwareVersionListFunction versionListFunction;

        static ControlSoftwareUpdater()
        {
            s_trace = new SeverityTraceSource("ControlSoftwareUpdater", System.Diagnostics.SourceLevels.Information);
            m_bUseFileVerification = true;
            // If the assertion for an unknown family does not stop execution, both prefixes stay
            // null and UpdatePattern becomes just "*.exe", because concatenating null adds
            // nothing.
            if (Options.Options.IsLiveFamily)
            {
                s_strProductName = LiveProductName;
                s_updateFileVersionPrefix = LiveVersionPrefix;
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                s_strProductName = BroadcastProductName;
                s_updateFileVersionPrefix = BroadcastVersionPrefix;
            }
            else
            {
                PriroraAssert.Assert(false, "Unknown product family.");
            }

            UpdatePattern = s_strProductName + "*.exe";
        }

        internal ControlSoftwareUpdater()
        {
            new ControlSoftwareUpdateFunction();
            versionListFunction = new ControlSoftwareVersionListFunction();
            RegisterCommands();
        }

        internal void SetVersionDataName(string versionDataName)
        {
            versionListFunction.SetVersionDataName(versionDataName);
        }

        private void RegisterCommands()
        {
            // Registered under the "SoftwareUpdate" command level; with an argument the command
            // sets the flag, and without one it only prints the current value.
            Cmd cmd = new Cmd("UseFileVerification", "Whether to use update file verification before installing updates.", SetUseFileVerification,
                                new OptionalArgument("UseVerification", "Whether verification should be used."));

            Interp interp = Singleton<Interp>.Instance;
            CmdLevel level = interp.FindOrAddLevel("SoftwareUpdate");
            level.AddCmd(cmd);
        }

        private void SetUseFileVerification(UserArgumentValues args)
        {
            bool bV;
            // When the argument is absent or not a valid bool the flag is left unchanged; the
            // current value is printed in every case.
            if (args.GetBoolValueForArgument("UseVerification", out bV))
            {
                m_bUseFileVerification = bV;
                s_trace.TraceInformation(string.Format("User set use software update file verification to {0}", m_bUseFileVerification));
            }
            Console.WriteLine(string.Format("Use software update file verification: {0}", m_bUseFileVerification));
        }

        internal static bool FindUpdateFile(out string strAbsoluteFilePath, out string strFileName)
        {
            strFileName = null;
            strAbsoluteFilePath = null;
            try
            {
                // Search removable drives for update files.
                foreach (var drive in DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Removable && x.IsReady))
                {
                    strAbsoluteFilePath = Directory.GetFiles(drive.Name, UpdatePattern).FirstOrDefault();
                    if (strAbsoluteFilePath != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during the scan, such as a drive being removed, gives false, the
                // same as finding nothing.
                return false;
            }

            if (String.IsNullOrWhiteSpace(strAbsoluteFilePath))
            {
                return false;
            }

            strFileName = Path.GetFileName(strAbsoluteFilePath);
            if (String.IsNullOrWhiteSpace(strFileName))
            {
                return false;
            }

            return true;
        }

        internal static void VerifyUpdateFile(string strAbsoluteFilePath, ref String updateVersion)
        {
            String strFileNameOnly = Path.GetFileNameWithoutExtension(strAbsoluteFilePath);
            if (strFileNameOnly.StartsWith(s_strProductName))
            {
                updateVersion = strFileNameOnly.Substring(s_strProductName.Length);
            }

            // With verification off, the name-derived version is used as is, but it must still
            // pass ParseVersion at the end.
            if (!m_bUseFileVerification)
            {
                s_trace.TraceInformation("File verification is disabled. Using version number from: " + strAbsoluteFilePath);
            }
            else if (Options.Options.IsLiveFamily && updateVersion.Equals("4.7.31.34111"))
            {
                // 4.7.31.34111 doesn't have description, check MD5
                byte[] data = { 0x17, 0xF0, 0xC2, 0xE4, 0x98, 0x64, 0xF6, 0xFA, 0x5B, 0xCF, 0xCB, 0x9A, 0x75, 0x9D, 0xA2, 0xEB };
                // For this one live version, the MD5 of the whole file is compared byte by byte
                // with the fixed table. Both are 16 bytes, so Zip pairs every byte, and any
                // difference throws.
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(strAbsoluteFilePath))
                    {
                        var hash = md5.ComputeHash(stream);
                        foreach (var x in hash.Zip(data, (b1, b2) => new { b1, b2 }))
                        {
                            if (x.b1 != x.b2)
                            {
                                throw new SoftwareUpdateException("Failed to verify the update file.");
                            }
                        }
                    }
                }
            }
            else
            {
                // signtool may not be distributed
                if (!File.Exists(@"C:\PRIRORA\Utils\signtool.exe"))
                {
                    // A missing tool fails the update instead of skipping the check.
                    throw new SoftwareUpdateException("Could not find file verification tool.");
                }

                string output;
                // Verify software update file using external verification tool.
                using (var activity = new Process())
                {
                    activity.StartInfo.FileName = @"C:\PRIRORA\Utils\signtool.exe";
                    // The path is quoted so that spaces survive. The output is verbose and
                    // includes the description, which the parsing below reads.
                    activity.StartInfo.Arguments = "verify /pa /v /d \"" + strAbsoluteFilePath + "\"";
                    activity.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    activity.StartInfo.UseShellExecute = false;
                    // Output is read to the end before WaitForExit, because waiting first could
                    // block once the tool fills the redirected pipe.
                    activity.StartInfo.RedirectStandardOutput = true;
                    activity.StartInfo.CreateNoWindow = true;

                    if (!activity.Start())
                    {
                        throw new SoftwareUpdateException("The verification tool did not begin successfully.");
                    }

                    // Grab the output.
                    output = activity.StandardOutput.ReadToEnd();

                    // Wait for verification to complete.
                    activity.WaitForExit();

                    // A nonzero exit code means the signature check failed, and the output is not
                    // parsed.
                    if (activity.ExitCode != 0)
                    {
                        throw new SoftwareUpdateException("Failed to verify the update file.");
                    }
                }

                bool found = false;
                // The Description field of the update file contains its version number after a specific prefix.
                using (StringReader strReader = new StringReader(output))
                {
                    // Stops at the end of the output or right after the first matching Description
                    // line, so the first match supplies the version.
                    while (true)
                    {
                        string line = strReader.ReadLine();
                        if (line == null || found)
                        {
                            break;
                        }

                        ParseDescriptionLine(line, ref found, ref updateVersion);
                    }

                    if (!found)
                    {
                        throw new SoftwareUpdateException("Unrecognised update file description.");
                    }
                }
            }

            ParseVersion(updateVersion);
        }

        private static void ParseDescriptionLine(string strTrimmedOutputLine, ref bool found, ref string updateVersion)
        {
            const string strDescription = "Description:";

            if (strTrimmedOutputLine.StartsWith(strDescription))
            {
                String strDescriptionValue = strTrimmedOutputLine.Substring(strDescription.Length).Trim();
                if (strDescriptionValue.Contains(s_updateFileVersionPrefix))
                {
                    found = true;
                    updateVersion = strDescriptionValue.Substring(strDescriptionValue.IndexOf(s_updateFileVersionPrefix, StringComparison.Ordinal) + s_updateFileVersionPrefix.Length);
                }
            }
        }

        private static void ParseVersion(string versionNumber)
        {
            // Strict checking on update version.
            if (String.IsNullOrWhiteSpace(versionNumber))
            {
                throw new SoftwareUpdateException("Unknown update file version.");
            }

            // Splitting drops empty entries, so "1..2.3.4" still gives four parts. Each part must
            // parse as UInt32: "1.2.3" fails with three parts, and "1.2.3.x" fails to parse.
            var components = versionNumber.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (components.Length != 4 || components.Any(s => !UInt32.TryParse(s, out _)))
            {
                throw new SoftwareUpdateException("Unrecognised update file version: " + versionNumber);
            }
        }
    }
}
