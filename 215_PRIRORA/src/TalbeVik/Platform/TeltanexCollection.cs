/*
 * Keeps a table of the machine's drives, keyed by the upper-cased first two characters of the
 * drive name, with a short display name and an availability flag for each. ReduceToolbox must run
 * first, because naming and availability checks rely on the system drive (C:\) and media drive it
 * picks. ShowDeployment marks every entry unavailable and rescans, BuildBuilder looks up a name,
 * and ReduceComponent rechecks and returns the available entries. Every access to the table holds
 * drivesLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.Platform {
  internal class TeltanexCollection {
    private static readonly SeverityTraceSource severity
        = new SeverityTraceSource("CurrentDrives");

    private const string systemDriveName = "SYS";
    private const string hardDiskPrefix = "HD";
    private const string defaultDriveName = "DSK";

    /// <summary>
    /// Entries are never removed, so a drive that disappears stays with IsAvailable false and keeps
    /// its name.
    /// </summary>
    private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();
    private DriveInfo systemDrive;
    private DriveInfo mediaDrive;
    private readonly object drivesLock = new object();

    /// <summary>
    /// Throws NullReferenceException until ReduceToolbox has set systemDrive, and CheckAddin does
    /// the same for mediaDrive.
    /// </summary>
    public string FormatContext {
      get {
        return systemDrive.Name;
      }
    }

    public string CheckAddin {
      get {
        return mediaDrive.Name;
      }
    }

    public TeltanexCollection() {

    }

    public void ReduceToolbox() {
      var allDrives = DriveInfo.GetDrives();
      // Only an exact name match on C:\ counts. If there is none, a critical event is logged and
      // InvalidOperationException is thrown, leaving both drive fields unchanged.
      var systemIndex = Array.FindIndex(allDrives, drive => drive.Name == @"C:\");

      if (systemIndex >= 0) {
        systemDrive = allDrives[systemIndex];
        // On this platform the media drive is taken as the entry right after C: in the GetDrives
        // order; with nothing after C: the system drive is used.
        if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.LabChromebook && systemIndex + 1 < allDrives.Length) {
           mediaDrive = allDrives[systemIndex + 1];
        }
        else {
          // Off that platform the media drive is always the system drive.
          mediaDrive = systemDrive;
        }
      }
      else {
        severity.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, @"Cannot find the 'C:' disk drive!");
        throw new InvalidOperationException("Cannot find C: disk drive!");
      }
    }

    public void CopyTemplate() {
      lock (drivesLock) {
        foreach (var drive in drives) {
          drive.Value.IsAvailable = false;
        }
      }
    }

    public void ShowDeployment() {
      // Clearing first means drives absent from this scan stay unavailable.
      CopyTemplate();
      var driveList = DriveInfo.GetDrives();
      lock (drivesLock) {
        foreach (var drive in driveList) {
          UpdateDrive(drive);
        }
      }
    }

    /// <summary>
    /// Unknown drives get DSK; drivePath needs at least two characters, or Substring throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public string BuildBuilder(string drivePath) {
      DriveStatusInfo driveStatus;
      lock (drivesLock) {
        if (drives.TryGetValue(GetDriveKey(drivePath), out driveStatus)) {
          return driveStatus.UserName;
        }
      }
      return defaultDriveName;
    }

    public List<DriveStatusInfo> ReduceComponent() {
      lock (drivesLock) {
        // Availability is recomputed for every entry, including ones missing from the last scan,
        // before filtering.
        drives.Values.ForEach(RefreshAvailability);
        return drives.Values.Where(driveStatus => driveStatus.IsAvailable).ToList();
      }
    }

    /// <summary>
    /// Runs with drivesLock held by ShowDeployment. A known key keeps its original UserName and
    /// only gets the new DriveInfo and availability. Any exception, such as naming a fixed drive
    /// before ReduceToolbox, is logged and the drive is left out.
    /// </summary>
    private void UpdateDrive(DriveInfo drive) {
      try {
        if (severity.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information)) {
          severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
            @"UpdateDrive called with type={0} name={1} isready={2}",
            new object[] { drive.DriveType, drive.Name, drive.IsReady });
        }
        var driveKey = GetDriveKey(drive.Name);
        if (drives.ContainsKey(driveKey)) {
          drives[driveKey].SystemDriveInfo = drive;
          drives[driveKey].IsAvailable = IsDriveAvailable(drive);
          severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
            @"UpdateDrive updated {0} {1} {2}",
            new object[] { drives[driveKey].SystemDriveInfo.Name
          , drives[driveKey].UserName
          , drives[driveKey].IsAvailable });
        }
        else {
          var status = new DriveStatusInfo(drive);
          status.UserName = GetDriveUserName(drive);
          status.IsAvailable = IsDriveAvailable(drive);
          drives[driveKey] = status;
          severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
            @"UpdateDrive added {0} {1}",
            new object[] { status.SystemDriveInfo.Name, status.UserName });
        }
      }
      catch (Exception exception) {
        severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"UpdateDrive threw {0}",
            new object[] { exception });
      }
    }

    private string GetDriveTypePrefix(DriveType driveType) {
      switch (driveType) {
      case DriveType.Fixed:
        return "HD";
      case DriveType.Network:
        return "NET";
      case DriveType.Removable:
        return "USB";
      case DriveType.CDRom:
        return "CD";
      default:
        return defaultDriveName;
      }
    }

    private string GetDriveUserName(DriveInfo drive) {
      // The number is one more than the count of entries already recorded with the same
      // AddedDriveType, so the GetDrives order decides it: with two removable entries recorded,
      // the next removable drive becomes USB3.
      var driveNumber = CountDrivesOfType(drive.DriveType) + 1;
      var driveName = new StringBuilder();
      // On LabChromebook the system drive is SYS, and the media drive is HD with no number (off
      // LabChromebook that is C:). Any other fixed drive is HD plus its number.
      if (drive.DriveType == DriveType.Fixed) {
        if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.LabChromebook
          && drive.Name == FormatContext) {
          return systemDriveName;
        }
        else if (drive.Name == CheckAddin) {
          return hardDiskPrefix;
        }
        driveName.Append("HD");
      }
      else {
        var allkindOfDriveName = GetDriveTypePrefix(drive.DriveType);
        driveName.Append(allkindOfDriveName);
      }
      driveName.Append(driveNumber);
      return driveName.ToString();
    }
    private int CountDrivesOfType(DriveType driveType) {
      var driveCount = drives.Values.Count(driveStatus => driveStatus.AddedDriveType == driveType);
      return driveCount;
    }

    private bool IsDriveAvailable(DriveInfo drive) {
      try {
        var removableDrive = drive.DriveType == DriveType.Removable;

        var driveIsFixedWritable = false;
        // On LabChromebook a fixed drive counts only if it is the media drive; elsewhere any fixed
        // drive whose root is not read-only counts.
        if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.LabChromebook) {
          driveIsFixedWritable = (drive.DriveType == DriveType.Fixed)
            && (drive.Name == mediaDrive.Name);
        }
        else {
          driveIsFixedWritable = (drive.DriveType == DriveType.Fixed)
            && ((drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
        }

        var driveIsNetwork = drive.DriveType == DriveType.Network;
        // Removable and network drives count whatever their attributes, but each drive must also
        // report IsReady, and any exception makes it unavailable.
        return (removableDrive | driveIsFixedWritable | driveIsNetwork) && drive.IsReady;
      }
      catch (Exception) {
        return false;
      }
    }

    private string GetDriveKey(string drivePath) {
      // For example C:\ and c:\data both give the key C:.
      return drivePath.Substring(0, 2).ToUpperInvariant();
    }

    private void RefreshAvailability(DriveStatusInfo driveStatus) {
      driveStatus.IsAvailable = IsDriveAvailable(driveStatus.SystemDriveInfo);
    }

  }
}
