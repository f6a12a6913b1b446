/*
 * Lets a user copy a software file for the detected sound card variant from the application's
 * directory to a removable drive, reporting progress through popups. ExitBookmark chooses the file
 * from the hardware variant and ClearImage forgets it. Input, run on user interaction, does the
 * copy with whatever file is chosen at that moment.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;

namespace AudioEngine
{
	internal class TextFileCollection : AssignerFunction
	{
		private const string ExportDirectoryName = "BrooklynSoftware";

		/// <summary>
		/// Same folder name as the export directory: the file is read from this folder under the
		/// executable directory.
		/// </summary>
		private const string SoftwareDirectoryName = "BrooklynSoftware";
		private readonly string displayName;

		private string fileToExport;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("BrooklynSoftwareUpdateFunction", SourceLevels.Information);

		/// <summary>
		/// Only these three variants have a file; any other 020 variant leaves nothing to export.
		/// </summary>
		private static readonly Dictionary<DspSoundCardHardwareVariant, string> programmerFiles = new Dictionary<DspSoundCardHardwareVariant, string>
		{
			[DspSoundCardHardwareVariant.D020X2T1] = "DanteBrooklynSoftware_020_Mezzanine.dnt",
			[DspSoundCardHardwareVariant.D020X1] = "DanteBrooklynSoftware_D020X1.dnt",
			[DspSoundCardHardwareVariant.D020X3] = "DanteBrooklynSoftware_D020X3.dnt"
		};

		private string DspDisplayName => displayName;

		private string FileToExport
		{
			get
			{
				return fileToExport;
			}
			set
			{
				fileToExport = value;
			}
		}

		public TextFileCollection(string namePrefix, string displayName)
			: base(namePrefix + "DspBrooklynSoftwareExport", AssignerRegularity.Full, 0, 0, DisplayAs.VersionDataWebsite, null, InputValidity.ReadOnly, OutputValidity.Bool, DisplayUnits.Dominant, LedColourType.RedBlue, true)
		{
			this.displayName = displayName;
		}

		public void ExitBookmark(PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant variant)
		{
			// Both rejection paths clear the choice, so a later export reports there is nothing to
			// export.
			if (!DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(variant))
			{
				trace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported 020 card hardware variant: " + variant.ToDescription());
				FileToExport = string.Empty;
				return;
			}
			if (programmerFiles.TryGetValue(variant, out string value))
			{
				FileToExport = value;
				return;
			}
			trace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unknown programmer file for hardware variant: " + variant.ToDescription());
			FileToExport = string.Empty;
		}

		public void ClearImage()
		{
			FileToExport = string.Empty;
		}

		protected override void Input(ValueEventArgs e)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "User requested Brooklyn software export.");
			if (string.IsNullOrEmpty(FileToExport))
			{
				ShowProgress(inProgress: false, "No Brooklyn software to export", 0);
				trace.TraceEvent(TraceEventType.Error, 0, "Could not export Brooklyn software as FileToExport is missing");
				return;
			}
			// Picks the first removable drive in GetDrives order; any other removable drives are
			// ignored.
			DriveInfo driveInfo = (from d in DriveInfo.GetDrives()
			where d.DriveType == DriveType.Removable
			select d).FirstOrDefault();
			if (driveInfo == null)
			{
				ShowProgress(inProgress: false, "Could not find a removable drive to export to", 0);
				return;
			}
			ShowProgress(inProgress: true, "Beginning Brooklyn software export", 0);
			try
			{
				// Example: drive E:\ gives E:\ followed by the product export root folder and then
				// BrooklynSoftware.
				string exportDirectory = Path.Combine(driveInfo.Name, SystemFilePaths.ProductExportRootDirName, ExportDirectoryName);
				if (!Directory.Exists(exportDirectory))
				{
					Directory.CreateDirectory(exportDirectory);
				}
				string sourcePath = Path.Combine(ProcessUtil.ExecutableDirectory, SoftwareDirectoryName, FileToExport);
				string destinationPath = Path.Combine(exportDirectory, FileToExport);
				// File.Copy without an overwrite flag throws if the target exists, so an earlier
				// export is deleted first.
				if (File.Exists(destinationPath))
				{
					File.Delete(destinationPath);
				}
				File.Copy(sourcePath, destinationPath);
				ShowProgress(inProgress: false, "Brooklyn software export finished", 100);
			}
			catch (Exception ex)
			{
				// Any exception from the folder creation, delete or copy lands here, including a
				// missing source file.
				ShowProgress(inProgress: false, "Brooklyn software export failed", 0);
				trace.TraceEvent(TraceEventType.Error, 0, "Could not export Brooklyn software with {0}", ex);
			}
		}

		private void ShowProgress(bool inProgress, string message, int percent)
		{
			// Popups get 0 percent except on success, which sends 100.
			SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
		}
	}
}
