/*
 * Finds, checks and version-checks a control software update installer. FindUpdateFile looks on
 * removable drives for an executable whose name starts with the product family's prefix.
 * VerifyUpdateFile then takes a version from the file name and checks the file, either against a
 * fixed MD5 hash or with an external signature tool whose description line must carry the family's
 * description prefix. It then requires a four-part numeric version. The prefixes are set once in
 * the static constructor, and a console command toggles the verification flag that every later
 * call reads.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SoftwareUpdate;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
namespace PRIRORA.RalneRen.Platform
{
	internal class AddinDesignerDirectoryManager
	{
		private static readonly SeverityTraceSource trace;

		private static readonly string fileNamePrefix;

		private static readonly string descriptionPrefix;

		internal static readonly string UpdateFilePattern;

		private const string LiveFileNamePrefix = "PRIRORA_TempestLive_Console_v";

		private const string LiveDescriptionPrefix = "PRIRORA Live Console v";

		private const string BroadcastFileNamePrefix = "PRIRORA_TempestBroadcast_Console_v";

		private const string BroadcastDescriptionPrefix = "PRIRORA System T Console v";

		/// <summary>
		/// Starts true, and only the UseFileVerification console command changes it; the next
		/// VerifyUpdateFile call sees the new value.
		/// </summary>
		private static bool useFileVerification;

		/// <summary>
		/// The family options must already be known when this type is first used, because the
		/// prefixes and UpdateFilePattern are fixed here once; a Live system, for example, searches
		/// for PRIRORA_TempestLive_Console_v*.exe.
		/// </summary>
		static AddinDesignerDirectoryManager()
		{
			trace = new SeverityTraceSource("ControlSoftwareUpdater", SourceLevels.Information);
			useFileVerification = true;
			if (Options.Options.IsLiveFamily)
			{
				fileNamePrefix = LiveFileNamePrefix;
				descriptionPrefix = LiveDescriptionPrefix;
			}
			else if (Options.Options.IsBroadcastFamily)
			{
				fileNamePrefix = BroadcastFileNamePrefix;
				descriptionPrefix = BroadcastDescriptionPrefix;
			}
			else
			{
				PriroraAssert.Assert(false, "Unknown product family.");
			}
			UpdateFilePattern = fileNamePrefix + "*.exe";
		}

		internal AddinDesignerDirectoryManager()
		{
			new QueueTableDirectoryManager();
			new ControlSoftwareVersionListFunction();
			RegisterCommands();
		}

		private void RegisterCommands()
		{
			Singleton<Interp>.Instance.FindOrAddLevel("SoftwareUpdate").AddCmd(new Cmd("UseFileVerification", "Whether to use update file verification before installing updates.", UseFileVerificationCmd, new OptionalArgument("UseVerification", "Whether verification should be used.")));
		}

		/// <summary>
		/// With no argument the command only prints the current setting; a boolean argument changes
		/// the setting first and then prints it.
		/// </summary>
		private void UseFileVerificationCmd(UserArgumentValues args)
		{
			if (args.GetBoolValueForArgument("UseVerification", out var useVerification))
			{
				useFileVerification = useVerification;
				trace.TraceInformation($"User set use software update file verification to {useFileVerification}");
			}
			Console.WriteLine($"Use software update file verification: {useFileVerification}");
		}

		/// <summary>
		/// Only the root of each ready removable drive is searched, in enumeration order, and the
		/// first matching file wins; any exception while enumerating returns false instead of
		/// propagating.
		/// </summary>
		internal static bool FindUpdateFile(out string filePath, out string fileName)
		{
			fileName = null;
			filePath = null;
			try
			{
				DriveInfo[] drives = DriveInfo.GetDrives();
				foreach (DriveInfo drive in drives.Where(d => d.DriveType == DriveType.Removable && d.IsReady))
				{
					filePath = Directory.GetFiles(drive.Name, UpdateFilePattern).FirstOrDefault();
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

		internal static void VerifyUpdateFile(string filePath, ref string version)
		{
			string name = Path.GetFileNameWithoutExtension(filePath);
			if (name.StartsWith(fileNamePrefix))
			{
				version = name.Substring(fileNamePrefix.Length);
			}
			if (!useFileVerification)
			{
				trace.TraceInformation("File verification is disabled. Using version number from: " + filePath);
			}
			else
			{
				// For this one exact Live version the signature tool is not used; instead the
				// file's MD5 digest is compared byte by byte with the fixed table, and any
				// mismatch fails.
				if (Options.Options.IsLiveFamily && version.Equals("4.7.31.34111"))
				{
					byte[] expectedHash = new byte[16]
					{
						23,
						240,
						194,
						228,
						152,
						100,
						246,
						250,
						91,
						207,
						203,
						154,
						117,
						157,
						162,
						235
					};
					using (MD5 md5 = MD5.Create())
					using (FileStream inputStream = File.OpenRead(filePath))
					{
						if (md5.ComputeHash(inputStream).Zip(expectedHash, (b1, b2) => new
						{
							b1 = b1,
							b2 = b2
						}).Any(a => a.b1 != a.b2))
						{
							throw new SoftwareUpdateException("Failed to verify the update file.");
						}
					}
				}
				else
				{
					if (!File.Exists("C:\\PRIRORA\\Utils\\signtool.exe"))
					{
						throw new SoftwareUpdateException("Could not find file verification tool.");
					}
					string output;
					using (Process process = new Process())
					{
						process.StartInfo.FileName = "C:\\PRIRORA\\Utils\\signtool.exe";
						// verify /pa checks the Authenticode signature under the default policy,
						// /v gives verbose output and /d prints the description lines parsed
						// below; the path is quoted so that spaces survive.
						process.StartInfo.Arguments = "verify /pa /v /d \"" + filePath + "\"";
						process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
						process.StartInfo.UseShellExecute = false;
						process.StartInfo.RedirectStandardOutput = true;
						process.StartInfo.CreateNoWindow = true;
						if (!process.Start())
						{
							throw new SoftwareUpdateException("The verification tool did not begin successfully.");
						}
						// Standard output is read to the end before WaitForExit, so a full output
						// buffer cannot stall the tool while this thread waits; a non-zero exit
						// fails before any parsing.
						output = process.StandardOutput.ReadToEnd();
						process.WaitForExit();
						if (process.ExitCode != 0)
						{
							throw new SoftwareUpdateException("Failed to verify the update file.");
						}
					}
					bool verified = false;
					using (StringReader stringReader = new StringReader(output))
					{
						string line;
						while ((line = stringReader.ReadLine()) != null && !verified)
						{
							ParseDescriptionLine(line, ref verified, ref version);
						}
					}
					if (!verified)
					{
						throw new SoftwareUpdateException("Unrecognised update file description.");
					}
				}
			}
			CheckVersion(version);
		}

		private static void ParseDescriptionLine(string line, ref bool found, ref string version)
		{
			if (line.StartsWith("Description:"))
			{
				string description = line.Substring("Description:".Length).Trim();
				if (description.Contains(descriptionPrefix))
				{
					found = true;
					version = description.Substring(description.IndexOf(descriptionPrefix) + descriptionPrefix.Length);
				}
			}
		}

		private static void CheckVersion(string version)
		{
			if (string.IsNullOrWhiteSpace(version))
			{
				throw new SoftwareUpdateException("Unknown update file version.");
			}
			string[] parts = version.Split(new char[1]
			{
				'.'
			}, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 4 || parts.Any(part => !uint.TryParse(part, out var _)))
			{
				throw new SoftwareUpdateException("Unrecognised update file version: " + version);
			}
		}
	}
}
