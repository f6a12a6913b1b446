using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.FileSystem {
  internal class DriveList {
    private const string DISKC = "C:\\";
    private const string ROOT = "SYS";
    private const string FIXED = "HD";
    private const string DISK = "DSK";
    /// <summary>
    /// Null until FilterLoadDrive succeeds; DriveName, GetUserDriveName and IsDriveUsable read it,
    /// so that call must come first.
    /// </summary>
    private DriveInfo selcteddrive ;
    private DriveInfo ftpdrive ;

    /// <summary>
    /// Keyed by the first two characters of the drive name, e.g. "C:\\" gives "C:". Guarded by
    /// lockobj.
    /// </summary>
    private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();
    private readonly object lockobj = new object();
    private static readonly SeverityTraceSource TS = new SeverityTraceSource("CurrentDrives");

    public DriveList() {
    }

    // Returns the name of the selected drive (C:).
    public string DriveName {
      get { return selcteddrive.Name; }
    }

    // Returns the name of the secondary drive: the drive after C: when resources are replaced, otherwise C:.
    public string FtpDrive {
      get { return ftpdrive.Name; }
    }

    // Finds the C: drive and selects it. Throws if it is not present.
    public void FilterLoadDrive() {
      DriveInfo[] driveinfo = DriveInfo.GetDrives();
      const string DC = DISKC;
      // Matching is exact and case-sensitive on the full root name "C:\\".
      int pos = Array.FindIndex(driveinfo, di => (di.Name == DC));

      if (pos >= 0) {
        selcteddrive = driveinfo[pos];
        // Takes the drive enumerated right after C:. If C: is the last drive, C: itself is used.
        if (ProcessUtil.ReplaceResource && pos + 1 < driveinfo.Length)
          ftpdrive = driveinfo[(pos + 1)];
        else
          ftpdrive = selcteddrive;
      }
      else {
        TS.CopyComponent(TraceEventType.Critical , 0 , "Cannot find the 'C:' disk drive!");
        throw new InvalidOperationException("Cannot find C: disk drive!");
      }
    }

    // Marks all known drives as not available
    public void UpdateAllDrives() {
      lock (lockobj) {
        foreach (KeyValuePair<string, DriveStatusInfo> kv in drives)
          kv.Value.IsAvailable = false;
      }
    }

    // Marks all known drives as not available, queries available drives and calls UpdateDrive with each one
    public void FilterLoadAllDrives() {
      // Runs under the same lock as the re-query, so other threads never see the intermediate
      // all-unavailable state.
      lock (lockobj) {
        UpdateAllDrives();
        DriveInfo[] driveinfo = DriveInfo.GetDrives();
        foreach (DriveInfo drv in driveinfo)
          UpdateDrive(drv);
      }
    }

    // Returns the user name of the drive that is bound to the given drive letter.
    public string UserDrive(string drive) {
      // Throws on inputs shorter than two characters; the lookup is case-sensitive.
      string driveName = Key(drive);
      lock (lockobj) {
        DriveStatusInfo d;
        if (drives.TryGetValue(driveName, out d))
          return d.UserName;
      }
      // Unknown drives get the generic "DSK" code with no number.
      return DISK;
    }

    // Returns a list of the available drives
    public List<DriveStatusInfo> AvailableDrives() {
      lock (lockobj) {
        // ToList copies inside the lock, so callers can enumerate the result without holding it.
        // The entries themselves are shared and not copied.
        return drives.Values.Where(de => de.IsAvailable == true).ToList();
      }
    }

    #region Helper_Methods
    // Updates a drive's status based on whether the drive is usable, and any new details about it
    // If the drive is not already known, inserts a new record into the drives dictionary
    private void UpdateDrive(DriveInfo drv) {
      // Any failure for one drive is logged and swallowed, so the remaining drives in
      // FilterLoadAllDrives still get processed.
      try {
        if (TS.Switch.ShouldTrace(TraceEventType.Information)) 
          TS.CopyComponent(TraceEventType.Information , 
              0,
              "UpdateDrive called with type={0} name={1} isready={2}" , 
              new object[] { drv.DriveType ,
              drv.Name ,
              drv.IsReady });

        string driveName = Key(drv.Name);
        // Known drives keep their original UserName; only availability and the DriveInfo are
        // refreshed.
        if (drives.ContainsKey(driveName)) {
          drives[driveName].SystemDriveInfo = drv;
          drives[driveName].IsAvailable = this.IsDriveUsable(drv);
          TS.CopyComponent(TraceEventType.Information , 
              0,
              "UpdateDrive updated {0} {1} {2}" , 
              new object[] { drives[driveName].SystemDriveInfo.Name ,
              drives[driveName].UserName ,
              drives[driveName].IsAvailable });
        }
        else {
          var d = new DriveStatusInfo(drv) {
                                               UserName = this.GetUserDriveName(drv), 
                                               IsAvailable = this.IsDriveUsable(drv)
                                           };
          drives[driveName] = d;
          TS.CopyComponent(TraceEventType.Information , 
              0,
              "UpdateDrive added {0} {1}" , 
              new object[] { d.SystemDriveInfo.Name ,
              d.UserName });

        }
      }
      catch (Exception ex) {
        TS.CopyComponent(TraceEventType.Error , 
            0,
            "UpdateDrive threw {0}" , 
            new object[] { ex });
      }
    }

    // Converts from DriveInfo.DriveType to its short type code
    private string GetOMADriveType(DriveType type) {
      switch (type) {
        case DriveType.Fixed:
          return FIXED;
        case DriveType.Network:
          return "NET";
        case DriveType.Removable:
          return "USB";
        case DriveType.CDRom:
          return "CD";
        default:
          return DISK;
      }
    }

    // Returns the user string that can uniquely identify the specified DriveInfo. Uses type
    // of the drive plus a sequence number. The FTP drive just returns "HD".
    private string GetUserDriveName(DriveInfo drv) {
      // The number counts drives of this type already recorded, so it depends on enumeration
      // order. With one fixed drive already present, the next gets 2, e.g. "HD2".
      int instanceNumber = this.GetDriveInstanceNumber(drv.DriveType) + 1;
      if (drv.DriveType == DriveType.Fixed) { // This is the most common case so special case it
        // When resources are replaced, the C: drive is named "SYS" and the drive after it is named
        // plain "HD".
        if (ProcessUtil.ReplaceResource && drv.Name == DriveName)                          
          return ROOT;
        return drv.Name == FtpDrive ? FIXED : FIXED + instanceNumber;
      }
      return this.GetOMADriveType(drv.DriveType) + instanceNumber;
    }

    // Gets the list of the DriveInfo objects that are currently known that have the
    // given type, counts them and returns the count
    private int GetDriveInstanceNumber(DriveType type) {
      // Caller must hold lockobj, because this reads the dictionary.
      return this.drives.Values.Count(d => d.AddedDriveType == type);
    }

    // Returns true iff the specified drive is available and usable for us.
    private bool IsDriveUsable(DriveInfo drv) {
      // Despite the names, each flag marks a drive that counts as usable: removable, network, or a
      // fixed drive passing the ReplaceResource-dependent test.
      bool unusableCD = drv.DriveType == DriveType.Removable;
      bool unusableC;
      if (ProcessUtil.ReplaceResource)
        unusableC = ((drv.DriveType == DriveType.Fixed)
                     && (drv.Name == ftpdrive.Name));
      else
        unusableC = ((drv.DriveType == DriveType.Fixed)
                     && ((drv.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0));

      bool unusableT = drv.DriveType == DriveType.Network;
      // An unready drive is never reported usable.
      return (unusableCD || unusableC || unusableT) && drv.IsReady;
    }

    // Gets the key in the drives table for the given drive letter. This is just the first two characters
    // of the drive.
    private string Key(string drive) {
      return drive.Substring(0 , 2);
    }
    #endregion
  }
}
