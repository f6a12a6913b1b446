/*
 * Finds and checks control software installers, and registers a console command that turns the
 * checking on or off. The static constructor picks the installer file-name prefix and the expected
 * signed description for the product family. The update function calls FindUpdateFile and then
 * VerifyUpdateFile, which ends in ValidateVersion. VerifyUpdateFile takes a version string from
 * the file name, and on the signtool path takes it again from the signature description;
 * ValidateVersion then demands four numeric parts. The static verification flag is shared by the
 * command handler and VerifyUpdateFile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SoftwareUpdate;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen
{
    internal class ModuleInitializer
    {
        private static readonly SeverityTraceSource s_trace;

        /// <summary>
        /// Each prefix is matched against installer file names, and each description against the
        /// description signtool prints; the static constructor chooses the pair by product family.
        /// </summary>
        private const string LiveInstallerPrefix = "PRIRORA_TempestLive_Console_v";
        private const string LiveFileDescription = "PRIRORA Live Console v";
        private const string BroadcastInstallerPrefix = "PRIRORA_TempestBroadcast_Console_v";
        private const string BroadcastFileDescription = "PRIRORA System T Console v";

        private const string SignToolPath = "C:\\PRIRORA\\Utils\\signtool.exe";
        private const string DescriptionPrefix = "Description:";

        private static readonly string s_softwareNew;
        private static readonly string s_title;
        internal static readonly string s_variantInstallerSearchPattern;

        /// <summary>
        /// Starts true and changes only through the UseFileVerification command; because it is
        /// static, the setting holds for every later update in this process.
        /// </summary>
        private static bool s_useFileVerification = true;

        static ModuleInitializer()
        {
            s_trace = new SeverityTraceSource("ControlSoftwareUpdater", SourceLevels.Information);

            if(Options.Options.IsLiveFamily)
            {
                s_softwareNew = LiveInstallerPrefix;
                s_title = LiveFileDescription;
            }
            else if(Options.Options.IsBroadcastFamily)
            {
                s_softwareNew = BroadcastInstallerPrefix;
                s_title = BroadcastFileDescription;
            }
            else
            {
                PriroraAssert.Assert(false, "Unknown product family.");
            }
            // For the Live family this gives "PRIRORA_TempestLive_Console_v*.exe".
            s_variantInstallerSearchPattern = s_softwareNew + "*.exe";
        }

        internal ModuleInitializer()
        {
            // Both objects are created and dropped here; this class keeps no reference to them.
            new ControlSoftwareUpdateFunction();
            new ControlSoftwareVersionListFunction();

            AddCommands();
        }

        private void AddCommands()
        {
            // adding the command to disable/enable update file verification
            Singleton<Interp>.Instance.FindOrAddLevel("SoftwareUpdate", null).AddCmd(new Cmd("UseFileVerification", "Whether to use update file verification before installing updates.",
            UseFileVerificationCommand, new Argument[] { new OptionalArgument("UseVerification", "Whether verification should be used.") }));
        }

        private void UseFileVerificationCommand(UserArgumentValues values)
        {
            // When the argument is absent or is not read as a bool, the setting is left unchanged
            // and only the current value is printed.
            if(values.GetBoolValueForArgument("UseVerification", out var useFileVerification))
            {
                s_useFileVerification = useFileVerification;

                s_trace.TraceInformation(string.Format("User set use software update file verification to {0}", s_useFileVerification));
            }

            Console.WriteLine(string.Format("Use software update file verification: {0}", s_useFileVerification));
        }

        /// <summary>
        /// Returns the first file matching the installer pattern in the root directory of the first
        /// ready removable drive that has one. Any exception while scanning, such as a drive being
        /// removed, gives false with both outputs null. outputFileName is the bare name with
        /// extension, which the caller uses as the name of its copy.
        /// </summary>
        internal static bool FindUpdateFile(out string outputFileSoftwareNew, out string outputFileName)
        {
            outputFileName = null;
            outputFileSoftwareNew = null;

            try
            {
                foreach(var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady))
                {
                    outputFileSoftwareNew = Directory.GetFiles(drive.Name, s_variantInstallerSearchPattern)
                        .FirstOrDefault();
                    if(outputFileSoftwareNew != null)
                    {
                        break;
                    }
                }
            }
            catch(Exception) // a removable drive might be ejected
            {
                return false;
            }

            if(string.IsNullOrWhiteSpace(outputFileSoftwareNew))
            {
                return false;
            }

            outputFileName = Path.GetFileName(outputFileSoftwareNew);

            if(string.IsNullOrWhiteSpace(outputFileName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// outputFileName can be replaced in two places: by the version taken from the file name
        /// when the name carries the prefix, and on the signtool path by the version from the
        /// signed description, which wins. With verification off only the file name is used, so an
        /// unprefixed name leaves the caller's value for ValidateVersion to judge.
        /// </summary>
        internal static void VerifyUpdateFile(string outputFileSoftwareNew, ref string outputFileName)
        {
            var fileName = Path.GetFileNameWithoutExtension(outputFileSoftwareNew);
            if(fileName.StartsWith(s_softwareNew))
            {
                outputFileName = fileName.Substring(s_softwareNew.Length);
            }

            if(!s_useFileVerification)
            {
                s_trace.TraceInformation("File verification is disabled. Using version number from: " + outputFileSoftwareNew);
            }
            else
            {
                // This one Live file-name version is checked by MD5 digest against a fixed table
                // instead of by signtool, and it keeps the version taken from the file name.
                if(Options.Options.IsLiveFamily && outputFileName.Equals("4.7.31.34111"))
                {
                    var hash = new byte[]
                                   {
                                       0x17, 0xf0, 0xc2, 0xe4, 0x98, 0x64, 0xf6, 0xfa, 0x5b, 0xcf, 0xcb, 0x9a, 0x75, 0x9d, 0xa2, 0xeb
                                   };

                    using(MD5 md5 = MD5.Create())
                    {
                        using(var stream = File.OpenRead(outputFileSoftwareNew))
                        {
                            // MD5 yields 16 bytes and the table has 16, so Zip pairs every byte;
                            // any mismatch rejects the file.
                            foreach(var b in md5.ComputeHash(stream).Zip(hash, (v1, v2) => new { v1, v2 }))
                            {
                                if(b.v1 != b.v2)
                                {
                                    throw new SoftwareUpdateException("Failed to verify the update file.");
                                }
                            }
                        }
                    }
                }
                else
                {
                    if(!File.Exists(SignToolPath))
                    {
                        throw new SoftwareUpdateException("Could not find file verification tool.");
                    }

                    using(var signingCheckProcess = new Process())
                    {
                        signingCheckProcess.StartInfo.FileName = SignToolPath;
                        // The arguments ask signtool to verify with the default authentication
                        // policy, verbosely, and to print the file description that
                        // CheckDescriptionLine reads.
                        signingCheckProcess.StartInfo.Arguments = "verify /pa /v /d \"" + outputFileSoftwareNew + "\"";
                        signingCheckProcess.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                        signingCheckProcess.StartInfo.UseShellExecute = false;
                        signingCheckProcess.StartInfo.RedirectStandardOutput = true;
                        signingCheckProcess.StartInfo.CreateNoWindow = true;
                        if(!signingCheckProcess.Start())
                        {
                            throw new SoftwareUpdateException("The verification tool did not begin successfully.");
                        }

                        // Output is read to the end before WaitForExit so the tool cannot block on
                        // a full output pipe while this thread waits for it.
                        var verificationOutput = signingCheckProcess.StandardOutput.ReadToEnd();

                        signingCheckProcess.WaitForExit();

                        if(signingCheckProcess.ExitCode != 0)
                        {
                            throw new SoftwareUpdateException("Failed to verify the update file.");
                        }

                        var requiredFileDescriptionFound = false;
                        using(var reader = new StringReader(verificationOutput))
                        {
                            string line;
                            // Scanning stops at the first description line that names the expected
                            // title.
                            while((line = reader.ReadLine()) != null && !requiredFileDescriptionFound)
                            {
                                CheckDescriptionLine(line, ref requiredFileDescriptionFound, ref outputFileName);
                            }
                        }

                        // A validly signed file whose description lacks this family's title is
                        // still refused; neither family title contains the other.
                        if(!requiredFileDescriptionFound)
                        {
                            throw new SoftwareUpdateException("Unrecognised update file description.");
                        }
                    }
                }
            }

            ValidateVersion(outputFileName);
        }

        private static void CheckDescriptionLine(string line, ref bool requiredFileDescriptionFound, ref string outputFileName)
        {
            if(line.StartsWith(DescriptionPrefix))
            {
                var fileDescription = line.Substring(DescriptionPrefix.Length).Trim();
                if(fileDescription.Contains(s_title))
                {
                    requiredFileDescriptionFound = true;
                    outputFileName = fileDescription.Substring(fileDescription.IndexOf(s_title, StringComparison.Ordinal) + s_title.Length);
                }
            }
        }

        private static void ValidateVersion(string outputFileName)
        {
            if(string.IsNullOrWhiteSpace(outputFileName))
            {
                throw new SoftwareUpdateException("Unknown update file version.");
            }

            var segments = outputFileName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            if(segments.Length != 4 || segments.Any(seg => !uint.TryParse(seg, out _)))
            {
                throw new SoftwareUpdateException("Unrecognised update file version: " + outputFileName);
            }
        }
    }
}
