/*
 * Copies a fixed set of firmware files from the Firmware151 folder beside the executable onto the
 * first removable drive, and reports each stage in a progress popup. Input runs synchronously. It
 * finds the drive and builds the target directory under the export root. It then picks the file
 * list from the product family and replaces each destination file. It reports failure or
 * completion at the end. If no removable drive is present, it stops before touching any file.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using Options;

namespace AudioEngine
{
  /// <summary>
  /// The class that handles the user interaction to export a Blacklight Card's firmware.
  /// </summary>
  class PathSettings : AssignerFunction
  {
    /// <summary>
    /// Directory within removable device to use as the firmware export location.
    /// </summary>
    private const string nameSet = @"Firmware\D151";

    public PathSettings(ProjectAttribute card)
      : base("External151CardFirmwareUpdate", AssignerRegularity.External151CardSession, AssignerRegularityHelper.ToRegular(AssignerRegularity.External151CardSession, card.BlacklightPortIndex), 0, DisplayAs.ProgressPopup, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.None, true)
    {
    }

    /// <summary>
    /// The trace source for this class.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("External151CardUpdateFunction", SourceLevels.Information);

    protected override void Input(ValueEventArgs e)
    {
      traceSource.TraceEvent(TraceEventType.Information, 0, "User requested D151 card firmware export.");
      // The popup is opened as in progress, and each later call closes it with a final message.
      ShowProgress(true, "Beginning D151 firmware export", 0);

      // The first drive in GetDrives order whose type is Removable is used. FirstOrDefault yields
      // null when there is none.
      DriveInfo removableDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
      if (removableDrive == null)
      {
        ShowProgress(false, "Could not find a removable drive to export to", 0);
        return;
      }

      try
      {
        string targetDirectory = Path.Combine(removableDrive.Name, SystemFilePaths.ProductExportRootDirName, nameSet);
        // CreateDirectory also creates any missing parent directories, such as the export root.
        if (!Directory.Exists(targetDirectory))
        {
          Directory.CreateDirectory(targetDirectory);
        }

        string[] firmwareFiles;
        if (Options.Options.IsBroadcastFamily)
        {
          firmwareFiles = new string[] { "Firmware151.pof", "Firmware151_version.txt", "DanteSoftware151_SysT_NonSRC.dnt", "DanteSoftware151_SysT_NonSRC_version.txt", "DanteSoftware151_SysT_SRC.dnt", "DanteSoftware151_SysT_SRC_version.txt" };
        }
        else if (Options.Options.IsLiveFamily)
        {
          firmwareFiles = new string[] { "Firmware151.pof", "Firmware151_version.txt", "DanteSoftware151_Live_BLIIBridge.dnt", "DanteSoftware151_Live_BLIIBridge_version.txt", "DanteSoftware151_Live_XLightBridge.dnt", "DanteSoftware151_Live_XLightBridge_version.txt" };
        }
        else
        {
          // When neither family applies, the loop copies nothing, yet the export still reports
          // finished at 100 percent.
          firmwareFiles = new string[] { };
        }

        foreach (string firmwareFile in firmwareFiles)
        {
          string sourceFile = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware151", firmwareFile);
          string destinationFile = Path.Combine(targetDirectory, firmwareFile);
          // File.Copy without an overwrite flag throws if the destination exists, so the old copy
          // is deleted first.
          if (File.Exists(destinationFile))
          {
            File.Delete(destinationFile);
          }
          // A missing source file throws here and jumps to the catch. Files copied before it stay
          // on the drive.
          File.Copy(sourceFile, destinationFile);
        }

        ShowProgress(false, "Firmware export finished", 100);
      }
      catch (Exception exception)
      {
        ShowProgress(false, $"Firmware export failed", 0);
        // The exception is logged after the popup reports failure, so the user sees the result
        // first.
        traceSource.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", exception);
      }
    }

    private void ShowProgress(bool inProgress, string message, int percent)
    {
      SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
    }

  }
}
