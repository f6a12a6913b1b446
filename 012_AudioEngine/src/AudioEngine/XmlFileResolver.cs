using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using OptionsFamily = Options.Options;


// warning CS1591: Missing XML comment for publicly visible type or member ...

#pragma warning disable 1591

namespace AudioEngine
{
  /// <summary>
  /// An AssignerFunction which handles export of firmware to USB 
  /// </summary>
  internal class XmlFileResolver : AssignerFunction
  {
    /// <summary>
    /// Destination sub-directory below the export root directory on the removable drive
    /// </summary>
    private const string OutputList = "Firmware\\D151";

    /// <summary>
    /// Its regular comes from the card's port, so each port has its own export button.
    /// </summary>
    public XmlFileResolver(ResourceType external151Card)
      : base("External151CardFirmwareUpdate",
        AssignerRegularity.Usb,
        AssignerRegularityHelper.ToRegular(AssignerRegularity.Usb, external151Card.BlacklightPortIndex),
        0,
        DisplayAs.ActionButton0,
        null,
        InputValidity.Valid,
        OutputValidity.GuiOnly,
        DisplayUnits.Numerical,
        LedColourType.NoLed)
    {
    }

    private static readonly SeverityTraceSource TraceSource =
      new SeverityTraceSource("External151CardUpdateFunction", SourceLevels.Information);

    protected override void Input(ValueEventArgs e)
    {
      TraceSource.TraceEvent(TraceEventType.Information, 0,
        "User requested D151 card firmware export.");

      // Shows the progress popup before the drive search, so the user gets feedback even if no
      // drive is found.
      SendEvent(true, "Beginning D151 firmware export", 0);

      // Get the root of the removable drive (if present)
      var firstDrive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);

      if (firstDrive == null)
      {
        SendEvent(false, "Could not find a removable drive to export to", 0);
        return;
      }

      try
      {
        // build target directory and make sure it exists
        var outputPath = Path.Combine(firstDrive.Name, SystemFilePaths.ProductExportRootDirName, OutputList);
        // CreateDirectory also creates missing parent folders, such as the export root.
        if (!Directory.Exists(outputPath))
          Directory.CreateDirectory(outputPath);

        // build array of strings - make up the file names we want to copy
        string[] exportFile151;
        // The family decides which Dante firmware pair goes with the card firmware. Broadcast is
        // checked first, so it wins if both flags are set.
        if (OptionsFamily.IsBroadcastFamily)
        {
          exportFile151 = new[]
          {
            MenuItemSerializer.FirmwareFileName, MenuItemSerializer.VersionFileName,
            MenuItemSerializer.NonSrcFirmwareFileName, MenuItemSerializer.NonSrcVersionFileName,
            MenuItemSerializer.SrcFirmwareFileName, MenuItemSerializer.SrcVersionFileName
          };
        }
        else if (OptionsFamily.IsLiveFamily)
        {
          exportFile151 = new[]
          {
            MenuItemSerializer.FirmwareFileName, MenuItemSerializer.VersionFileName,
            MenuItemSerializer.BliiBridgeFirmwareFileName, MenuItemSerializer.BliiBridgeVersionFileName,
            MenuItemSerializer.XLightBridgeFirmwareFileName, MenuItemSerializer.XLightBridgeVersionFileName
          };
        }
        else
        {
          // A product that is neither family exports nothing but still reports that the export
          // finished.
          exportFile151 = new string[0]; // will not run any file operations below
        }


        // copy the D151 files
        foreach (var file in exportFile151)
        {
          var source = Path.Combine(ProcessUtil.ExecutableDirectory, MenuItemSerializer.PackageIdentifier, file);
          var destination = Path.Combine(outputPath, file);

          // File.Copy without overwrite throws when the target exists, so any existing copy is
          // deleted first.
          if (File.Exists(destination))
            File.Delete(destination);

          // A missing source file throws here; files copied earlier in the loop stay on the drive.
          File.Copy(source, destination);
        }

        SendEvent(false, "Firmware export finished", 100);
      }
      catch (Exception ex)
      {
        // Any I/O failure hides the progress bar and shows a generic message; the full exception
        // goes only to the trace.
        SendEvent(false, "Firmware export failed", 0);
        TraceSource.TraceEvent(TraceEventType.Error, 0,
          "Could not export firmware with {0}", ex);
      }
    }

    private void SendEvent(bool showProgressbar, string message, int progress)
    {
      SendToDisplays(new ProgressPopupValueEventArgs(showProgressbar, message, progress));
    }
  }
}
