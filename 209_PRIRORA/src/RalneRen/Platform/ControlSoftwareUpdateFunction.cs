/*
 * Performs a control-software update when its button is triggered. A background thread finds the
 * update file on a removable drive, copies it to the local folder after deleting older copies,
 * verifies it, runs the installer silently, runs the reboot script of the new version, and then
 * requests exit and shutdown, reporting each step in a progress popup. ControlSoftwareUpdater
 * holds the update-file naming chosen by product family, along with the search and verification
 * logic and a console command that turns verification on or off. Verification either trusts the
 * file name, compares a fixed hash for one version, or runs a signing tool and reads its
 * description line. In every case the resulting version must be four dot-separated unsigned
 * integers.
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
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform
{
	sealed class ControlSoftwareUpdateFunction : AssignerFunction
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ControlSoftwareUpdateFunction", SourceLevels.Information);
		/// <summary>
		/// Gives readable text for known installer exit codes; any other non-zero code is reported
		/// by its number.
		/// </summary>
		private static readonly Dictionary<int, string> installerErrorMessages = new Dictionary<int, string>
		{
			{ 100, "Cannot install on a non-embedded platform." },
			{ 101, "Unsupported Windows Embedded version." },
			{ 102, "Cannot install without administrator privileges." },
			{ 103, "Unable to configure firewall." }
		};

		public ControlSoftwareUpdateFunction()
			: base("ControlSoftwareUpdate", AssignerRegularity.System, 0, 0, DisplayAs.PressableLatchingButton, null, InputValidity.AllowTrigger, OutputValidity.NoImplicitOutput, DisplayUnits.None, LedColourType.Tricolour, true)
		{
		}

		public void ShowProgress(bool visible, string message, int percentage)
		{
			SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percentage));
		}

		protected override void Input(ValueEventArgs e)
		{
			traceSource.TraceEvent(TraceEventType.Information, 0, "User requested software update.");
			// A background thread lets the trigger return at once and does not keep the process
			// alive on exit.
			var thread = new Thread(UpdateSoftwareThread)
			{
				IsBackground = true,
				Name = "Control Software Update"
			};
			ThreadManager.Add(thread);
			var boolArgs = e as BoolValueEventArgs;
			// Input that is not a bool, such as a plain trigger, closes the popup when the update
			// finishes.
			var param = boolArgs == null ? true : boolArgs.BoolValue;
			thread.Start(param);
		}

		private void UpdateSoftwareThread(object state)
		{
			ThreadManager.Add();
			string localFilePath = null;

			try
			{
				var closeOnFinish = (bool)state;

				string sourceFilePath;

				if (!ControlSoftwareUpdater.FindUpdateFile(out sourceFilePath, out var updateFileName))
				{
					throw new SoftwareUpdateException("Could not find an update file.");
				}

				// Removing earlier local copies first matters because File.Copy throws if the
				// destination exists, and the source name matches this same pattern.
				Directory.GetFiles(@"C:\PRIRORA\", ControlSoftwareUpdater.updateFilePattern).ToList().ForEach(File.Delete);

				ShowProgress(true, "Copying update file", 10);

				// Set before copying so that finally deletes the local copy after any later
				// failure.
				localFilePath = Path.Combine(@"C:\PRIRORA\", updateFileName);

				File.Copy(sourceFilePath, localFilePath);

				ShowProgress(true, "Verifying update file", 20);

				string updateVersion = string.Empty;
				// The local copy is the one verified, so the file that gets installed is the file
				// that was checked.
				ControlSoftwareUpdater.VerifyUpdateFile(localFilePath, ref updateVersion);

				var controlSoftwareVersion = ProcessUtil.ExecutableVersionInfo;

				// A matching version aborts the update; if version info is unavailable, this check
				// is skipped.
				if (controlSoftwareVersion != null && controlSoftwareVersion.FileVersion == updateVersion)
				{
					throw new SoftwareUpdateException("Cannot update to the currently running version.");
				}

				traceSource.TraceEvent(TraceEventType.Information, 0, "Updating with software version " + updateVersion);

				ShowProgress(true, "Installing update " + updateVersion, 30);

				RunInstaller(localFilePath);

				Thread.Sleep(5000);

				ShowProgress(true, "Installing update " + updateVersion, 70);

				Thread.Sleep(1000);

				ShowProgress(true, "Installing update " + updateVersion, 80);

				// File.Delete does not throw for a missing file, so repeating it in finally is
				// harmless.
				File.Delete(localFilePath);

				// When closeOnFinish is false, the popup stays visible at 90% until shutdown.
				if (closeOnFinish)
				{
					ShowProgress(false, "Update finished", 100);
				}
				else
				{
					ShowProgress(true, "Finishing update", 90);
				}

				Thread.Sleep(5000);

				// Example: version 5.2.20.51000 runs "v5.2.20.51000\RebootFromHere.cmd" under the
				// install root, so the script must come from the version just installed.
				RunRebootScript(SystemFilePaths.WinEmbApplicationInstallRootDir + "v" + updateVersion + "\\RebootFromHere.cmd");

				Thread.Sleep(10000);

				// Reached only if the installer and the reboot script both exited with code 0.
				SystemStartSequencerClient.Instance.RequestExitAndShutdown();
			}
			catch (SoftwareUpdateException ex)
			{
				ShowProgress(false, "Update failed: " + ex.Message, 0);
				traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex.Message);
			}
			catch (Exception ex)
			{
				ShowProgress(false, "Update failed", 0);
				traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread failed with: {0}", ex);
			}
			finally
			{
				try
				{
					if (localFilePath != null)
					{
						File.Delete(localFilePath);
					}
				}
				catch (Exception ex)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateSoftwareThread could not delete update file with: {0}", ex.Message);
				}
			}
		}

		private static void RunInstaller(string installerPath)
		{
			var workingDirectory = Path.GetDirectoryName(installerPath);

			// GetDirectoryName returns null for a root path, so the installer would have no
			// working directory.
			if (workingDirectory == null)
			{
				throw new SoftwareUpdateException("Missing directory name for installer.");
			}

			using (var installerProcess = new Process())
			{
				installerProcess.StartInfo.FileName = installerPath;
				installerProcess.StartInfo.Arguments = "/S";
				installerProcess.StartInfo.WorkingDirectory = workingDirectory;
				installerProcess.StartInfo.UseShellExecute = false;
				installerProcess.StartInfo.CreateNoWindow = true;

				if (!installerProcess.Start())
				{
					throw new SoftwareUpdateException("The installer did not begin successfully.");
				}

				// Blocks the update thread until the installer exits. Example: exit code 102
				// throws with the administrator-privileges text, while 7 throws "Error code 7".
				installerProcess.WaitForExit();
				if (installerProcess.ExitCode != 0)
				{
					if (installerErrorMessages.TryGetValue(installerProcess.ExitCode, out var message))
					{
						throw new SoftwareUpdateException("The installer did not complete successfully. " + message);
					}
					
					throw new SoftwareUpdateException(string.Format("The installer did not complete successfully. Error code {0}", installerProcess.ExitCode));
				}
			}
		}

		private static void RunRebootScript(string scriptPath)
		{
			using (var rebootProcess = new Process())
			{
				rebootProcess.StartInfo.FileName = scriptPath;
				rebootProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

				if (!rebootProcess.Start())
				{
					throw new SoftwareUpdateException("The reboot script did not begin successfully.");
				}

				rebootProcess.WaitForExit();

				if (rebootProcess.ExitCode != 0)
				{
					throw new SoftwareUpdateException(string.Format("The reboot script did not complete successfully. Error code {0}", rebootProcess.ExitCode));
				}
			}
		}
	}

	internal class ControlSoftwareUpdater
	{
		private static readonly SeverityTraceSource traceSource;
		private static readonly string updateFilePrefix;
		private static readonly string descriptionPrefix;
		internal static readonly string updateFilePattern;
		private const string LiveFilePrefix = "PRIRORA_TempestLive_Console_v";
		private const string LiveDescriptionPrefix = "PRIRORA Live Console v";
		private const string BroadcastFilePrefix = "PRIRORA_TempestBroadcast_Console_v";
		private const string BroadcastDescriptionPrefix = "PRIRORA System T Console v";
		/// <summary>
		/// Shared by all verifications; it starts true, and only the console command changes it.
		/// </summary>
		private static bool useFileVerification;
		private static ControlSoftwareVersionListFunction versionListFunction;

		/// <summary>
		/// The prefixes depend on the product family; file names and signature descriptions must
		/// both match the family this build is for.
		/// </summary>
		static ControlSoftwareUpdater()
		{
			traceSource = new SeverityTraceSource("ControlSoftwareUpdater", SourceLevels.Information);
			useFileVerification = true;

			if (Options.Options.IsLiveFamily)
			{
				updateFilePrefix = LiveFilePrefix;
				descriptionPrefix = LiveDescriptionPrefix;
			}
			else if (Options.Options.IsBroadcastFamily)
			{
				updateFilePrefix = BroadcastFilePrefix;
				descriptionPrefix = BroadcastDescriptionPrefix;
			}
			else
			{
				PriroraAssert.Assert(false, "Unknown product family.");
			}

			updateFilePattern = updateFilePrefix + "*.exe";
		}

		/// <summary>
		/// versionListFunction is static, so SetVersionDataName on any instance reaches the
		/// function made by the last construction.
		/// </summary>
		internal ControlSoftwareUpdater()
		{
			new ControlSoftwareUpdateFunction();
			versionListFunction = new ControlSoftwareVersionListFunction();
			RegisterCommands();
		}

		public void SetVersionDataName(string versionDataName)
		{
			versionListFunction.SetVersionDataName(versionDataName);
		}

		private void RegisterCommands()
		{
			Singleton<Interp>.Instance.FindOrAddLevel(@"SoftwareUpdate").AddCmd(new Cmd(@"UseFileVerification", @"Whether to use update file verification before installing updates.", UseFileVerificationCommand, new OptionalArgument(@"UseVerification", @"Whether verification should be used.")));
		}

		private void UseFileVerificationCommand(UserArgumentValues arguments)
		{
			bool useVerification;

			// Without the argument, the command only prints the current setting.
			if (arguments.GetBoolValueForArgument("UseVerification", out useVerification))
			{
				useFileVerification = useVerification;
				traceSource.TraceInformation(string.Format("User set use software update file verification to {0}", useFileVerification));
			}

			Console.WriteLine(string.Format("Use software update file verification: {0}", useFileVerification));
		}

		/// <summary>
		/// Searches only the top folder of each ready removable drive, in enumeration order, and
		/// returns the first match. Any exception, such as a drive removed mid-scan, returns false
		/// with both outputs null.
		/// </summary>
		internal static bool FindUpdateFile(out string updateFilePath, out string updateFileName)
		{
			updateFileName = null;
			updateFilePath = null;

			try
			{
				foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady))
				{
					updateFilePath = Directory.GetFiles(drive.Name, updateFilePattern).FirstOrDefault();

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

			updateFileName = Path.GetFileName(updateFilePath);
			if (string.IsNullOrWhiteSpace(updateFileName))
			{
				return false;
			}

			return true;
		}

		internal static void VerifyUpdateFile(string updateFilePath, ref string version)
		{
			string fileName = Path.GetFileNameWithoutExtension(updateFilePath);
			// Example: "PRIRORA_TempestLive_Console_v5.2.20.51000.exe" gives "5.2.20.51000". If
			// the name lacks the prefix, the caller's value is kept.
			if (fileName.StartsWith(updateFilePrefix))
			{
				version = fileName.Substring(updateFilePrefix.Length);
			}

			// With verification off, the version taken from the file name is only checked by
			// ValidateVersion.
			if (!useFileVerification)
			{
				traceSource.TraceInformation("File verification is disabled. Using version number from: " + updateFilePath);
			}
			else if (Options.Options.IsLiveFamily && version.Equals("4.7.31.34111"))
			{
				// Live version 4.7.31.34111 was mistakenly given a timestamp signature because it was signed for a platform that never sent its timestamp signature to Microsoft.
				// Since its timestamp has expired and its signature is otherwise the same as the subsequent version, accept a matching file hash in its place.
				// Computed using: CertUtil -hashfile <file> MD5
				byte[] md5OfFile = { 0x17, 0xf0, 0xc2, 0xe4, 0x98, 0x64, 0xf6, 0xfa, 0x5b, 0xcf, 0xcb, 0x9a, 0x75, 0x9d, 0xa2, 0xeb };
				using (var md5 = System.Security.Cryptography.MD5.Create())
				{
					using (var stream = File.OpenRead(updateFilePath))
					{
						// Any differing byte between the computed MD5 and the expected hash
						// rejects the file.
						if (md5.ComputeHash(stream).Zip(md5OfFile, (h1, h2) => new { h1 = h1, h2 = h2 }).Any(hs => hs.h1 != hs.h2))
						{
							throw new SoftwareUpdateException("Failed to verify the update file.");
						}
					}
				}
			}
			else
			{
				if (!File.Exists(@"C:\PRIRORA\Utils\signtool.exe"))
				{
					throw new SoftwareUpdateException("Could not find file verification tool.");
				}

				string output;

				using (var process = new Process())
				{
					process.StartInfo.FileName = @"C:\PRIRORA\Utils\signtool.exe";
					// The path is quoted so that folders containing spaces reach the tool as one
					// argument.
					process.StartInfo.Arguments = "verify /pa /v /d \"" + updateFilePath + "\"";
					process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardOutput = true;
					process.StartInfo.CreateNoWindow = true;

					if (!process.Start())
					{
						throw new SoftwareUpdateException("The verification tool did not begin successfully.");
					}

					// Output is read to the end before waiting; otherwise a full redirected pipe
					// could block the tool and WaitForExit would never return.
					output = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					if (process.ExitCode != 0)
					{
						throw new SoftwareUpdateException("Failed to verify the update file.");
					}
				}

				bool correctDescription;

				using (var stringReader = new StringReader(output))
				{
					string line;
					correctDescription = false;
					// Stops at the first description line naming this family, whose version
					// replaces the one taken from the file name.
					while ((line = stringReader.ReadLine()) != null && !correctDescription)
					{
						ParseDescriptionLine(line, ref correctDescription, ref version);
					}
				}

				if (!correctDescription)
				{
					throw new SoftwareUpdateException("Unrecognised update file description.");
				}
			}

			// Runs after every path, so even unverified files need a well-formed version.
			ValidateVersion(version);
		}

		/// <summary>
		/// Example: with the Live prefix, "Description: PRIRORA Live Console v5.2.20.51000" sets
		/// version to "5.2.20.51000". Lines without the prefix change nothing.
		/// </summary>
		private static void ParseDescriptionLine(string line, ref bool correctDescription, ref string version)
		{
			if (line.StartsWith("Description:"))
			{
				string description = line.Substring("Description:".Length).Trim();
				int index = description.IndexOf(descriptionPrefix, StringComparison.Ordinal);
				if (index >= 0)
				{
					correctDescription = true;
					version = description.Substring(index + descriptionPrefix.Length).Trim();
				}
			}
		}

		private static void ValidateVersion(string version)
		{
			// Example description for version format:
			//     PRIRORA Live Console v4.1.5.1234
			//     PRIRORA Live Console v5.2.20.51000

			if (string.IsNullOrWhiteSpace(version))
			{
				throw new SoftwareUpdateException("Unknown update file version.");
			}

			// Empty parts are dropped, so "5..20.1" has three parts and is rejected. "5.2.x.1"
			// fails the unsigned parse, while "5.2.20.51000" passes.
			var splitVersion = version.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

			if (splitVersion.Length != 4 || splitVersion.Any(part => !uint.TryParse(part, out var temp)))
			{
				throw new SoftwareUpdateException("Unrecognised update file version: " + version);
			}
		}
	}
}
