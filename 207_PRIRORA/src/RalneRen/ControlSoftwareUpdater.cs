/*
 * Locates and verifies control software update installers and owns the update functions and a
 * console command. The static constructor picks a file name prefix and a signature description
 * prefix for the product family. FindUpdateFile searches the root of each ready removable drive
 * for the file pattern. VerifyUpdateFile takes the version from the file name, then confirms it by
 * a signtool signature check (or, for one listed version, an MD5 digest), and ValidateVersion
 * requires four numeric parts. A console command can turn signature checking off, and after that
 * the file name version only has to be well formed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PRIRORA.CmdInterp;
using PRIRORA.RalneRen.SoftwareUpdate;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using Options;

// ReSharper disable once CheckNamespace
namespace PRIRORA.RalneRen
{
    internal class ControlSoftwareUpdater
    {
        private static readonly SeverityTraceSource ComPortsTrace =
            new SeverityTraceSource("ControlSoftwareUpdater", SourceLevels.Information);

        /// <summary>
        /// File name prefix of the installer; the version follows it directly in the file name.
        /// </summary>
        private static readonly string ProductName;

        /// <summary>
        /// Prefix of the signed description text; the version follows it directly in the
        /// description.
        /// </summary>
        private static readonly string ExecutableName;

        internal static readonly string UpdateFileName;

        static ControlSoftwareUpdater()
        {
            if (Options.Options.IsLiveFamily)
            {
                ProductName = "PRIRORA_TempestLive_Console_v";
                ExecutableName = "PRIRORA Live Console v";
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                ProductName = "PRIRORA_TempestBroadcast_Console_v";
                ExecutableName = "PRIRORA System T Console v";
            }
            else
            {
                // If neither family matches, ProductName stays null, and because concatenation
                // treats null as empty the search pattern becomes "*.exe".
                PriroraAssert.Assert(false, "Unknown product family.");
            }
            // For example, the Live family matches "PRIRORA_TempestLive_Console_v4.7.32.5.exe".
            UpdateFileName = ProductName + "*.exe";
        }

        internal ControlSoftwareUpdater()
        {
            // Both functions are constructed without keeping a reference here.
            new ControlSoftwareUpdateFunction();
            new ControlSoftwareVersionListFunction();
            AddOptions();
        }

        private void AddOptions()
        {
            // Adds the "SoftwareUpdate" command level if it is missing, then registers
            // UseFileVerification with an optional boolean argument.
            var level = Singleton<Interp>.Instance.FindOrAddLevel("SoftwareUpdate", null);
            level.AddCmd(new Cmd("UseFileVerification", "Whether to use update file verification before installing updates.", FileVerification,
                    new OptionalArgument("UseVerification", "Whether verification should be used.")));
        }
        /// <summary>
        /// Static, so the setting applies to every verification in the process; it starts enabled.
        /// </summary>
        private static bool useFileVerification = true;

        /// <summary>
        /// Changes the flag only when the argument parses as a bool, and always prints the current
        /// value, so calling it without an argument just reports the setting.
        /// </summary>
        private void FileVerification(UserArgumentValues argumentValues)
        {
            bool usingFileVerification;
            if (argumentValues.GetBoolValueForArgment("UseVerification", out usingFileVerification))
            {
                useFileVerification = usingFileVerification;
                ComPortsTrace.TraceInformation(string.Format("User set use software update file verification to {0}",
                    useFileVerification));
            }
            Console.WriteLine(string.Format("Use software update file verification: {0}",
                useFileVerification));
        }

        internal static bool FindUpdateFile(out string inFile, out string outFile)
        {
            outFile = null;
            inFile = null;
            try
            {
                // Drives are tried in GetDrives order and only their top directory is searched,
                // and the first match on the first drive that has one wins.
                foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady))
                {
                    inFile = Directory.GetFiles(drive.Name, UpdateFileName).FirstOrDefault();
                    if (inFile != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while enumerating drives or files counts as "no update file".
                return false;
            }
            if (string.IsNullOrWhiteSpace(inFile))
            {
                return false;
            }
            // Returns only the file name, which callers join onto their own destination folder.
            outFile = Path.GetFileName(inFile);
            if (string.IsNullOrWhiteSpace(outFile))
            {
                return false;
            }
            return true;
        }

        internal static void VerifyUpdateFile(string inFile, ref string consoleVersion)
        {
            var fileName = Path.GetFileNameWithoutExtension(inFile);
            if (fileName.StartsWith(ProductName))
            {
                consoleVersion = fileName.Substring(ProductName.Length);
            }
            // With verification off, only the file name version's format is checked.
            if (!useFileVerification)
            {
                ComPortsTrace.TraceInformation("File verification is disabled. Using version number from: " + inFile);
                ValidateVersion(consoleVersion);
                return;
            }
            // For this one version on the Live family, the file's MD5 digest is compared byte by
            // byte with the 16 bytes below instead of running signtool.
            if (Options.Options.IsLiveFamily && consoleVersion.Equals("4.7.31.34111"))
            {
                var expectedHash = new byte[]
                {
                23, 240, 194, 228, 152, 100, 246, 250, 91, 207, 203, 154, 117, 157, 162, 235
                };
                using (var md5 = MD5.Create())
                {
                    using (var installerStream = File.OpenRead(inFile))
                    {
                        foreach (var hashByteCombo in md5.ComputeHash(installerStream).Zip(expectedHash,
                            (b1, b2) => new {b1, b2}))
                        {
                            if (hashByteCombo.b1 != hashByteCombo.b2)
                            {
                                throw new SoftwareUpdateException("Failed to verify the update file.");
                            }
                        }
                    }
                }
                ValidateVersion(consoleVersion);
                return;
            }
            // Signature verification needs signtool at this fixed path and throws without it.
            if (!File.Exists("C:\\PRIRORA\\Utils\\signtool.exe") == true)
            {
                throw new SoftwareUpdateException("Could not find file verification tool.");
            }
            string outputString;
            using (var verify = new Process())
            {
                verify.StartInfo.FileName = "C:\\PRIRORA\\Utils\\signtool.exe";
                verify.StartInfo.Arguments = string.Format("verify /pa /v /d \"{0}\"", inFile);
                verify.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                verify.StartInfo.UseShellExecute = false;
                verify.StartInfo.RedirectStandardOutput = true;
                verify.StartInfo.CreateNoWindow = true;
                if (!verify.Start())
                {
                    throw new SoftwareUpdateException("The verification tool did not begin successfully.");
                }
                // Standard output is read to the end before waiting, so the child cannot block on
                // a full output pipe while this side waits for it to exit.
                outputString = verify.StandardOutput.ReadToEnd();
                verify.WaitForExit();
                if (verify.ExitCode != 0)
                {
                    throw new SoftwareUpdateException("Failed to verify the update file.");
                }
            }
            using (var reader = new StringReader(outputString))
            {
                string line;
                bool foundDescription = false;
                // Stops after the first matching description line; the version taken from the
                // signature then replaces the one derived from the file name.
                while ((line = reader.ReadLine()) != null && !foundDescription)
                {
                    ParseSigntoolOutputLine(line, ref foundDescription, ref consoleVersion);
                }
                if (!foundDescription)
                {
                    throw new SoftwareUpdateException("Unrecognised update file description.");
                }
            }
            ValidateVersion(consoleVersion);
        }

        private static void ParseSigntoolOutputLine(string line, ref bool foundDescription, ref string consoleVersion)
        {
            if (line.StartsWith("Description:"))
            {
                string description = line.Substring("Description:".Length).Trim();
                if (description.Contains(ExecutableName))
                {
                    foundDescription = true;
                    consoleVersion = description.Substring(ExecutableName.Length);
                }
            }
        }

        private static void ValidateVersion(string consoleVersion)
        {
            // Check the file version to ensure it is valid
            if (string.IsNullOrWhiteSpace(consoleVersion))
            {
                throw new SoftwareUpdateException("Unknown update file version.");
            }
            var numbers = consoleVersion.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (numbers.Length != 4 || numbers.Any(v => { uint dummy; return !uint.TryParse(v, out dummy); }))
            {
                throw new SoftwareUpdateException("Unrecognised update file version: " + consoleVersion);
            }
        }
    }
}
