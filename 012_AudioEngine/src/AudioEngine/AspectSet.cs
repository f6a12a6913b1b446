using System;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	/// <summary>
	/// This class exports the D151 card firmware files to a removable drive
	/// for a single D151 card.
	/// </summary>
	internal class AspectSet : PRIRORA.AssignerLib.AssignerFunction
	{
		private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("External151CardUpdateFunction", System.Diagnostics.SourceLevels.Information);
		private const string exportSubDirectory = @"Firmware\D151";

		public AspectSet(ActionList card)
			: base("External151CardFirmwareUpdate", AssignerRegularity.External151CardFirmwareUpdate, AssignerRegularityHelper.ToRegular(AssignerRegularity.External151CardFirmwareUpdate, card.BlacklightPortIndex), 0, DisplayAs.ProgressPopup)
		{
		}

		/// <summary>
		/// Exports to the first ready removable drive found; if there are several, the others are never
		/// used.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested D151 card firmware export.");
			SendProgress(true, "Beginning D151 firmware export");

			// Locate a removeable drive
			var directory = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable && drive.IsReady);
			if (directory == null)
			{
				SendProgress(false, "Could not find a removable drive to export to");
				return;
			}

			try
			{
				// Firmware will be exported to a subfolder on the removeable drive
				var firmwarePath = Path.Combine(directory.Name, SystemFilePaths.ExportRootDirName, exportSubDirectory);

				// CreateDirectory also creates any missing parent folders, including the export
				// root.
				if (!Directory.Exists(firmwarePath))
				{
					Directory.CreateDirectory(firmwarePath);
				}

				string[] fileArray;

				// Broadcast consoles get the firmware plus the SysT Dante images with and without
				// SRC; live consoles get the firmware plus the live Dante image; any other family
				// copies nothing yet still reports success.
				if (Options.Options.IsBroadcastFamily)
				{
					fileArray = new[]
					{
						ComponentContext.versionAvailable, ComponentContext.logCount,
						ComponentContext.optionsInstance, ComponentContext.currentFilter,
						ComponentContext.rootWindow, ComponentContext.propStoreCollection
					};
				}
				else if (Options.Options.IsLiveFamily)
				{
					fileArray = new[]
					{
						ComponentContext.versionAvailable, ComponentContext.logCount,
						ComponentContext.dataInitialized, ComponentContext.managerList
					};
				}
				else
				{
					fileArray = new string[]{};
				}

				foreach (var file in fileArray)
				{
					var source = Path.Combine(ProcessUtil.ExecutableDirectory, ComponentContext.containerInstance, file);
					var dest = Path.Combine(firmwarePath, file);

					// File.Copy without the overwrite flag throws if the target exists, so the old
					// file is deleted first.
					if (File.Exists(dest))
					{
						// overwrite existing file
						File.Delete(dest);
					}
					// A missing source file throws here, which aborts the rest of the loop and
					// reports failure.
					File.Copy(source, dest);
				}

				SendProgress(false, "Firmware export finished", 100);
			}
			catch (Exception excep)
			{
				SendProgress(false, "Firmware export failed");
				
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"Could not export firmware with {0}", excep);
			}
		}

		private void SendProgress(bool inProgress, string message, int percent = 0)
		{
			// Send out progress
			this.SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
		}
	}
}
