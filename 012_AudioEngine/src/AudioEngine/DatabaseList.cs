/*
 * Exports the external card's firmware and version files from the program's own folder to the
 * first removable drive it finds, each time this assigner function receives input. Input reports
 * progress through a progress popup: it finds the drive, creates the export folder and picks the
 * file list from the device family flags. It then copies each file, replacing any copy already on
 * the drive. Any exception raised after the drive is found is caught, reported as a failed export
 * and traced.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Options;
namespace AudioEngine
{
	internal class DatabaseList : AssignerFunction
	{
		/// <summary>
		/// Verbatim string, so the backslash stays literal and Path.Combine appends both folder
		/// levels in one segment.
		/// </summary>
		private const string FirmwareSubdir = @"Firmware\D151";

		/// <summary>
		/// ToRegular uses the card's port index, so each port gets its own export function
		/// instance.
		/// </summary>
		public DatabaseList(PluginList parent)
			: base("External151CardFirmwareUpdate",
					 AssignerRegularity.Processor,
					 AssignerRegularityHelper.ToRegular(AssignerRegularity.Processor, parent.BlacklightPortIndex),
					 0,
					 DisplayAs.UpdateExternalCardFirmwareFunc,
					 null,
					 InputValidity.SubmitOnly,
					 OutputValidity.FeedbackOnly,
					 DisplayUnits.None,
					 LedColourType.None,
					 true
					)
		{
		}

		private static SeverityTraceSource Severity { get; } = new SeverityTraceSource("External151CardUpdateFunction", SourceLevels.Information);

		protected override void Input(ValueEventArgs e)
		{
			Severity.TraceEvent(TraceEventType.Information, 0, "User requested D151 card firmware export.");
			// Only this first status message passes true for requested; every later message passes
			// false.
			SendStatusMessage(true, "Beginning D151 firmware export");

			// Takes the first removable drive in the order GetDrives returns them; this lookup
			// sits outside the try, so its exceptions are not caught below.
			var usbDrive = DriveInfo.GetDrives().FirstOrDefault(d =>d.DriveType == DriveType.Removable);
			if (usbDrive == null)
			{
				SendStatusMessage(false, "Could not find a removable drive to export to");
				return;
			}

			// Now copy the relevant update file(s):
			try
			{
				// Example: a drive named "E:\" gives E:\, then the export root folder name, then
				// Firmware\D151.
				var exportDir = Path.Combine(usbDrive.Name, SystemFilePaths.ProductExportRootDirName, FirmwareSubdir);
				if (!Directory.Exists(exportDir))
				{
					// CreateDirectory also creates any missing parent folders along the path.
					Directory.CreateDirectory(exportDir);
				}

				string[] filesToProcess;

                // Dante broadcast device type
                if (Options.Options.IsBroadcastFamily)
                {
	                filesToProcess = new[]
	                {
		                TextFileToken.ExternalFirmwareFilename,
		                TextFileToken.ExternalVersionFilename,
		                TextFileToken.BroadcastDnetNonSrcFilename,
		                TextFileToken.BroadcastDnetNonSrcVersionFilename,
		                TextFileToken.BroadcastDnetSrcFilename,
		                TextFileToken.BroadcastDnetSrcVersionFilename,
	                };
	            }

	            // Dante Live device type
	            else if (Options.Options.IsLiveFamily)
	            {
					filesToProcess = new[]
					{
						TextFileToken.ExternalFirmwareFilename,
                        TextFileToken.ExternalVersionFilename,
                        TextFileToken.LiveDnetFilename,
                        TextFileToken.LiveDnetVersionFilename
					};
                }
                // Unknown device type
                else
	            {
		            // With neither family flag set, nothing is copied, yet the "finished" message
		            // is still sent with 100.
		            filesToProcess = new string[0];
	            }

                foreach (var file in filesToProcess)
				{
					// A missing source makes File.Copy throw into the catch below; files copied
					// earlier in the loop stay on the drive.
					var source = Path.Combine(ProcessUtil.ExecutableDirectory, TextFileToken.ExternalDirPath, file);
					var dest = Path.Combine(exportDir, file);
					if (File.Exists(dest))
					{
						// Deleting first is needed because File.Copy without the overwrite flag
						// throws when the destination exists.
						File.Delete(dest);
					}
					File.Copy(source, dest);
				}
				SendStatusMessage(false, "Firmware export finished", 100);
			}
			catch (Exception ex)
			{
				SendStatusMessage(false, "Firmware export failed");
				Severity.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
			}
		}

		/// <summary>
		/// The percentage defaults to 0, so only the finished message carries 100.
		/// </summary>
		private void SendStatusMessage(bool requested, string message, int percentage = 0)
		{
			SendToDisplays(new ProgressPopupValueEventArgs(requested, message, percentage));
		}
	}
}
