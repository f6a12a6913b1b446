/*
 * Locates an update file for the product family chosen at startup, verifies it and reads its
 * version. The static constructor picks the file name and signature description prefixes from the
 * family options and builds the search pattern used both for the removable drive search and for
 * the local cleanup. ReduceOptions finds the first matching executable on a ready removable drive.
 * DisconnectPackage takes the version from the file name, checks the file either against a fixed
 * hash or through the signing tool's description line, and validates a four-part numeric version.
 * A console command toggles verification for all later updates.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PRIRORA.CmdInterp;
using PRIRORA.Options;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.SoftwareUpdate;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RalneRen.Platform
{
    internal class PluginHelperOutlineAttribute
    {
        private static readonly SeverityTraceSource traceSource;

        private static readonly string fileNamePrefix;

        private static readonly string descriptionPrefix;

        internal static readonly string parentPath;

        private const string LiveFileNamePrefix = "PRIRORA_TempestLive_Console_v";

        private const string LiveDescriptionPrefix = "PRIRORA Live Console v";

        private const string BroadcastFileNamePrefix = "PRIRORA_TempestBroadcast_Console_v";

        private const string BroadcastDescriptionPrefix = "PRIRORA System T Console v";

        /// <summary>
        /// Static and shared by every caller. It is changed only by the UseFileVerification console
        /// command and is read each time DisconnectPackage runs.
        /// </summary>
        private static bool useFileVerification = true;

        /// <summary>
        /// Set by the instance constructor, so an instance must exist before DetachDirectory is
        /// called. Each new instance replaces the shared version list function.
        /// </summary>
        private static ControlSoftwareVersionListFunction versionListFunction;

        static PluginHelperOutlineAttribute()
        {
            traceSource = new SeverityTraceSource("ControlSoftwareUpdater", System.Diagnostics.SourceLevels.Information);

            // The live family is checked first, so when both options hold, the live prefixes are
            // used.
            if (Options.IsLiveFamily)
            {
                fileNamePrefix = PluginHelperOutlineAttribute.LiveFileNamePrefix;
                descriptionPrefix = PluginHelperOutlineAttribute.LiveDescriptionPrefix;
            }
            else if (Options.IsBroadcastFamily)
            {
                fileNamePrefix = PluginHelperOutlineAttribute.BroadcastFileNamePrefix;
                descriptionPrefix = PluginHelperOutlineAttribute.BroadcastDescriptionPrefix;
            }
            else
            {
                PriroraAssert.Assert(false, "Unknown product family.");
            }

            // The pattern matches any .exe whose name starts with the family's file name prefix.
            parentPath = PluginHelperOutlineAttribute.fileNamePrefix + "*.exe";
        }

        internal PluginHelperOutlineAttribute()
        {
            new DeviceAttributeOutlineAttribute();
            PluginHelperOutlineAttribute.versionListFunction = new ControlSoftwareVersionListFunction();
            this.RegisterCommands();
        }

        public void DetachDirectory(string lockCache)
        {
            PluginHelperOutlineAttribute.versionListFunction.SetVersionDataName(lockCache);
        }

        private void RegisterCommands()
        {
            Singleton<Interp>.Instance.FindOrAddLevel("SoftwareUpdate", null).AddCmd(new Cmd("UseFileVerification", "Whether to use update file verification before installing updates.", this.UseFileVerificationCmd, new OptionalArgument("UseVerification", "Whether verification should be used.")));
        }

        /// <summary>
        /// When a bool argument is read, it sets the flag and traces the change. Otherwise the flag
        /// is left as it is. Either way, the current value is printed.
        /// </summary>
        private void UseFileVerificationCmd(UserArgumentValues arguments)
        {
            if (arguments.GetBoolValueForArgument("UseVerification", out bool useVerification))
            {
                PluginHelperOutlineAttribute.useFileVerification = useVerification;
                PluginHelperOutlineAttribute.traceSource.TraceInformation($"User set use software update file verification to {PluginHelperOutlineAttribute.useFileVerification}");
            }

            Console.WriteLine($"Use software update file verification: {PluginHelperOutlineAttribute.useFileVerification}");
        }

        /// <summary>
        /// Drives are tried in the order GetDrives returns them. The first match on a ready
        /// removable drive wins, and later drives are not searched. Any exception while listing
        /// drives or files makes the method return false.
        /// </summary>
        internal static bool ReduceOptions(out string lockCache, out string lastLog)
        {
            lastLog = null;
            lockCache = null;

            try
            {
                foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady))
                {
                    lockCache = Directory.GetFiles(drive.Name, PluginHelperOutlineAttribute.parentPath).FirstOrDefault();
                    if (lockCache != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(lockCache))
            {
                return false;
            }

            // On success, lockCache holds the full path and lastLog the bare file name, e.g.
            // "E:\A.exe" gives "A.exe".
            lastLog = Path.GetFileName(lockCache);
            if (string.IsNullOrWhiteSpace(lastLog))
            {
                return false;
            }

            return true;
        }

        internal static void DisconnectPackage(string lockCache, ref string lastLog)
        {
            string fileName = Path.GetFileNameWithoutExtension(lockCache);
            if (fileName.StartsWith(PluginHelperOutlineAttribute.fileNamePrefix))
            {
                lastLog = fileName.Substring(PluginHelperOutlineAttribute.fileNamePrefix.Length);
            }

            // With verification off, the file itself is not checked and the version taken from the
            // name is used.
            if (!PluginHelperOutlineAttribute.useFileVerification)
            {
                PluginHelperOutlineAttribute.traceSource.TraceInformation("File verification is disabled. Using version number from: " + lockCache);
            }
            else
            {
                // For the live family and one specific version string, the file's MD5 hash is
                // compared byte by byte with a fixed table instead of running the signing tool.
                // Any differing byte fails the update.
                if (Options.IsLiveFamily && lastLog.Equals("4.7.31.34111"))
                {
                    var source = new byte[]
                    {
                        0x17, 0xf0, 0xc2, 0xe4, 0x98, 0x64, 0xf6, 0xfa, 0x5b, 0xcf, 0xcb, 0x9a, 0x75,
                        0x9d, 0xa2, 0xeb
                    };
                    using (var md5 = MD5.Create())
                    using (var stream = File.OpenRead(lockCache))
                        foreach (var tuple in md5.ComputeHash(stream).Zip(source,
                                     (b1, b2) => new
                                     {
                                         b1,
                                         b2
                                     }))
                        {
                            if (tuple.b1 != tuple.b2)
                                throw new SoftwareUpdateException("Failed to verify the update file.");
                        }
                }
                else
                {
                    // The tool must exist at the fixed local path; otherwise the update fails
                    // before any process is started.
                    if (!File.Exists(Path.Combine(@"C:\PRIRORA\", @"Utils\signtool.exe")))
                    {
                        throw new SoftwareUpdateException("Could not find file verification tool.");
                    }

                    string toolOutput;
                    using (var process = new Process())
                    {
                        process.StartInfo.FileName = @"C:\PRIRORA\Utils\signtool.exe";
                        // Asks the tool to verify the file under the default authenticode policy,
                        // with verbose output that includes the signature description parsed
                        // below.
                        process.StartInfo.Arguments = "verify /pa /v /d \"" + lockCache + "\"";
                        process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.CreateNoWindow = true;

                        if (!process.Start())
                        {
                            throw new SoftwareUpdateException("The verification tool did not begin successfully.");
                        }

                        // All output is read before WaitForExit so the tool cannot stall on a full
                        // output pipe while this thread waits for it to exit.
                        toolOutput = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();

                        // Any nonzero exit code counts as a failed signature check.
                        if (process.ExitCode != 0)
                        {
                            throw new SoftwareUpdateException("Failed to verify the update file.");
                        }
                    }
            
                    bool descriptionFound = false;
                    using (var reader = new StringReader(toolOutput))
                    {
                        string input;
                        // Stops at the first description line containing the family's description
                        // prefix. The version found there replaces the one taken from the file
                        // name.
                        while ((input = reader.ReadLine()) != null && !descriptionFound)
                        {
                            PluginHelperOutlineAttribute.ParseDescriptionLine(input, ref descriptionFound, ref lastLog);
                        }
                    }
                    if (!descriptionFound)
                    {
                        throw new SoftwareUpdateException("Unrecognised update file description.");
                    }
                }
            }

            PluginHelperOutlineAttribute.ValidateVersion(lastLog);
        }

        private static void ParseDescriptionLine(string line, ref bool found, ref string version)
        {
            if (line.StartsWith("Description:"))
            {
                var description = line.Substring("Description:".Length).Trim();
                var index = description.IndexOf(PluginHelperOutlineAttribute.descriptionPrefix, StringComparison.Ordinal);
                if (index >= 0)
                {
                    found = true;
                    version = description.Substring(index + PluginHelperOutlineAttribute.descriptionPrefix.Length).Trim();
                }
            }
        }
        
        /// <summary>
        /// Requires exactly four dot-separated parts, each parsing as uint. Empty parts are dropped
        /// first, so "1..2.3.4" passes as four parts, while "1.2.3" or "1.2.3.x" throws.
        /// </summary>
        private static void ValidateVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                throw new SoftwareUpdateException("Unknown update file version.");
            }

            var parts = version.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 4 || parts.Any(s => !uint.TryParse(s, out var _)))
            {
                throw new SoftwareUpdateException("Unrecognised update file version: " + version);
            }
        }
    }
}
