/*
 * Finds, verifies and version-checks control-software update files for the update function, and
 * registers a console command that turns file verification on or off. A static constructor picks
 * the file-name and description prefixes for the product family and builds the search pattern from
 * the file-name prefix. FindUpdateFile searches removable drives. VerifyUpdateFile takes the
 * version from the file name and, unless verification is off, checks the file against a fixed
 * digest or with the signing tool, which also supplies the version. ValidateVersion then requires
 * four numeric parts. ModelCompatibility separately expands the current model into the set of
 * models compatible with it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.RalneRen.Platform.SoftwareUpdate;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform
{
    internal class ControlSoftwareUpdater
    {
        private static readonly SeverityTraceSource Tracer;

        private static readonly string FilePrefix;

        private static readonly string DescriptionPrefix;

        internal static readonly string UpdateFilePattern;

        private const string LiveFilePrefix = "PRIRORA_TempestLive_Console_v";

        private const string LiveDescriptionPrefix = "PRIRORA Live Console v";

        private const string BroadcastFilePrefix = "PRIRORA_TempestBroadcast_Console_v";

        private const string BroadcastDescriptionPrefix = "PRIRORA System T Console v";

        /// <summary>
        /// This flag is static, so every instance shares it. It starts true, only the
        /// UseFileVerification command changes it, and a change takes effect on the next
        /// VerifyUpdateFile call.
        /// </summary>
        private static bool useFileVerification;

        /// <summary>
        /// Static, so each new ControlSoftwareUpdater replaces the function that
        /// SetInstalledVersion updates.
        /// </summary>
        private static ControlSoftwareVersionListFunction versionListFunction;

        static ControlSoftwareUpdater()
        {
            Tracer = new SeverityTraceSource("ControlSoftwareUpdater", SourceLevels.Information);
            useFileVerification = true;

            if (Options.Options.IsLiveFamily)
            {
                FilePrefix = LiveFilePrefix;
                DescriptionPrefix = LiveDescriptionPrefix;
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                FilePrefix = BroadcastFilePrefix;
                DescriptionPrefix = BroadcastDescriptionPrefix;
            }
            else
            {
                // When neither family matches, both prefixes stay null. Concatenating null yields
                // just the suffix, so UpdateFilePattern becomes *.exe.
                PriroraAssert.Assert(false, "Unknown product family.");
            }

            UpdateFilePattern = FilePrefix + "*.exe";
        }

        internal ControlSoftwareUpdater()
        {
            new ControlSoftwareUpdateFunction();
            versionListFunction = new ControlSoftwareVersionListFunction();

            this.RegisterCommands();
        }

        /// <summary>
        /// Set the version number that the software update function is to report to the rest of the system
        /// when it has completed.
        /// </summary>
        ///
        /// <seealso cref="ControlSoftwareVersionListFunction"/>
        ///
        /// <param name="version">
        /// The version of the installed software when the software update is successfully completed
        /// </param>
        public void SetInstalledVersion(string version)
        {
            versionListFunction.SetVersionDataName(version);
        }

        private void RegisterCommands()
        {
            Singleton<Interp>.Instance.FindOrAddLevel("SoftwareUpdate").AddCmd(
                new Cmd(
                     "UseFileVerification",
                    "Whether to use update file verification before installing updates.",
                    this.OnUseFileVerification,
                    new OptionalArgument(
                        "UseVerification",
                        "Whether verification should be used.")));
        }

        private void OnUseFileVerification(UserArgumentValues arguments)
        {
            // With no argument, or one that is not a boolean, the setting is left as it is and
            // only its current value is printed.
            if (arguments.GetBoolValueForArgument("UseVerification", out var useVerification))
            {
                useFileVerification = useVerification;
                Tracer.TraceInformation(string.Format("User set use software update file verification to {0}", useFileVerification));
            }

            Console.WriteLine(string.Format("Use software update file verification: {0}", useFileVerification));
        }

        internal static bool FindUpdateFile(out string updateFilePath, out string fileName)
        {
            fileName = null;
            updateFilePath = null;

            try
            {
                // Only ready removable drives are searched, in the order GetDrives returns them,
                // and only in each drive's root folder. The first match on the first drive that
                // has one is used.
                foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady))
                {
                    updateFilePath = Directory.GetFiles(drive.Name, UpdateFilePattern).FirstOrDefault();

                    if (updateFilePath != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any error while listing drives or files counts as no file found rather than
                // being thrown.
                return false;
            }

            if (string.IsNullOrWhiteSpace(updateFilePath))
            {
                return false;
            }

            fileName = Path.GetFileName(updateFilePath);
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Verify the update file, extracting the software version.
        /// </summary>
        ///
        /// <param name="updateFilePath">
        /// The update file.
        /// </param>
        ///
        /// <param name="version">
        /// Updated with the software version if verification succeeds.
        /// </param>
        ///
        /// <exception cref="SoftwareUpdateException">
        /// Thrown if the update file or the verification tool is missing, verification fails, or the file does not
        /// contain a recognised and valid version description.
        /// </exception>
        internal static void VerifyUpdateFile(string updateFilePath, ref string version)
        {
            /* Strip off the known prefix from the update file name to get the package version number. */
            var fileName = Path.GetFileNameWithoutExtension(updateFilePath);
            // Example: a file named FilePrefix followed by 1.2.3.4.exe yields version 1.2.3.4. A
            // name without the prefix leaves version as the caller passed it, which is empty.
            if (fileName.StartsWith(FilePrefix))
            {
                version = fileName.Substring(FilePrefix.Length);
            }

            // With verification off, the file-name version is used as it is and is checked only
            // for format.
            if (!useFileVerification)
            {
                Tracer.TraceInformation("File verification is disabled. Using version number from: " + updateFilePath);
                ValidateVersion(version);
                return;
            }

            // For this one Live-family version, the file is checked against a fixed MD5 digest
            // instead of a signature, and the file-name version is kept.
            if (Options.Options.IsLiveFamily && version.Equals("4.7.31.34111"))
            {
                var expectedHash = new byte[] { 0x17, 0xf0, 0xc2, 0xe4, 0x98, 0x64, 0xf6, 0xfa, 0x5b, 0xcf, 0xcb, 0x9a, 0x75, 0x9d, 0xa2, 0xeb };
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(updateFilePath))
                    {
                        // Zip pairs the computed and expected digests byte by byte, both being 16
                        // bytes long, and the first difference throws.
                        foreach (var pair in md5.ComputeHash(stream).Zip(expectedHash, (b1, b2) => new { b1, b2 }))
                        {
                            if (pair.b1 != pair.b2)
                            {
                                throw new SoftwareUpdateException("Failed to verify the update file.");
                            }
                        }
                    }
                }

                ValidateVersion(version);
                return;
            }

            /* Verify the digital signature */
            if (!File.Exists(@"C:\PRIRORA\Utils\signtool.exe"))
            {
                throw new SoftwareUpdateException("Could not find file verification tool.");
            }

            string output;

            using (var signTool = new Process())
            {
                signTool.StartInfo.FileName = @"C:\PRIRORA\Utils\signtool.exe";
                // The update path is quoted so a path with spaces reaches the tool as one
                // argument; the description the tool prints is parsed below.
                signTool.StartInfo.Arguments = "verify /pa /v /d \"" + updateFilePath + "\"";
                signTool.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                signTool.StartInfo.UseShellExecute = false;
                signTool.StartInfo.RedirectStandardOutput = true;
                signTool.StartInfo.CreateNoWindow = true;

                if (!signTool.Start())
                {
                    throw new SoftwareUpdateException("The verification tool did not begin successfully.");
                }

                // Output is read to the end before WaitForExit, so the tool cannot block on a full
                // output pipe while this thread waits for it to exit.
                output = signTool.StandardOutput.ReadToEnd();

                signTool.WaitForExit();
                if (signTool.ExitCode != 0)
                {
                    throw new SoftwareUpdateException("Failed to verify the update file.");
                }
            }

            var descriptionFound = false;
            using (var reader = new StringReader(output))
            {
                string line;

                // Stops at the first line whose description contains DescriptionPrefix. The
                // file-name version is then replaced by the version from the description.
                while ((line = reader.ReadLine())
                                    != null && !descriptionFound)
                {
                    ParseDescriptionLine(line, ref descriptionFound, ref version);
                }
            }

            if (!descriptionFound)
            {
                throw new SoftwareUpdateException("Unrecognised update file description.");
            }

            ValidateVersion(version);
        }

        private static void ParseDescriptionLine(string line, ref bool descriptionFound, ref string version)
        {
            if (line.StartsWith("Description:"))
            {
                var description = line.Substring("Description:".Length).Trim();
                var prefixIndex = description.IndexOf(DescriptionPrefix,
                    StringComparison.Ordinal);

                if (prefixIndex >= 0)
                {
                    descriptionFound = true;
                    version = description.Substring(prefixIndex + DescriptionPrefix.Length).Trim();
                }
            }
        }

        private static void ValidateVersion(string version)
        {
            /* Validate the verified version number */
            if (string.IsNullOrWhiteSpace(version))
            {
                throw new SoftwareUpdateException("Unknown update file version.");
            }

            var parts = version.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 4 || parts.Any(s => !uint.TryParse(s, out _)))
            {
                throw new SoftwareUpdateException("Unrecognised update file version: " + version);
            }
        }
    }

    internal static class ModelCompatibility
    {
        /// <summary>
        /// Returns the current model plus every model listed as compatible with it. The set is
        /// empty when the model is Unavailable, and a model with no entry yields only itself.
        /// </summary>
        public static HashSet<Model> GetCurrentModels(Dictionary<Model, HashSet<Model>> compatibleModels)
        {
            var data = new HashSet<Model>();
            var currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            if (currentModel != Model.Unavailable)
            {
                data.Add(currentModel);

                if (compatibleModels.TryGetValue(currentModel, out var models))
                {
                    data.UnionWith(models);
                }
            }

            return data;
        }
    }
}
