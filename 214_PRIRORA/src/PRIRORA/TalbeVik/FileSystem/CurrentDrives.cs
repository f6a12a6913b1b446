using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.FileSystem
{
    class CurrentDrives
    {
	const string cDriveLabel = @"SYS";
	const string hardDrive = @"HD";
	const string unknown = "DSK";
	private DriveInfo primaryDisk;
	private DriveInfo partitionDisk;
	private readonly Dictionary<string, DriveStatusInfo> drivesByName = new Dictionary<string, DriveStatusInfo>();
	private readonly object drivesLock = new object();
	private static readonly SeverityTraceSource DriveTraceSource = new SeverityTraceSource("CurrentDrives");

        /// <summary>
        /// Returns the Name of the primaryDisk drive. 
        /// </summary>
        public string PrimaryDrive {
            get {
                return primaryDisk.Name;
            }
        }
        /// <summary>
        /// Returns the Name of the partitionDisk drive.
        /// </summary>
	public string PartitionDrive {
		get {
			return partitionDisk.Name;
		}
	}

	/// <summary>
	/// Finds and sets the primaryDisk and partitionDisk fields. If the C: drive does not exist, throw an InvalidOperationException.
	/// </summary>
        public void FindSystemDrives()
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            // Matched by full root name, so only the root "C:\" counts; "c:\" or "C:" would not
            // match.
            int primeDiskIndex = Array.FindIndex(drives, d => d.Name == @"C:\");
            if (primeDiskIndex >= 0) {
                primaryDisk = drives[primeDiskIndex];
                if (ProcessUtil.IsOnAConsole && primeDiskIndex + 1 < drives.Length) {
                    // On a console the partition is taken to be the drive listed right after C:;
                    // if C: is last the system disk is used as the partition.
                    partitionDisk = drives[primeDiskIndex + 1];
                }  
                else {
                    // Off a console, or when C: is the last drive, the system and data disk are
                    // the same drive, so both names compare equal to C:.
                    partitionDisk = primaryDisk;
                }
            }
            else {
                DriveTraceSource.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }

        }

        /// <summary>
        /// Marks all drives as unavailable.
        /// </summary>
        public void SetAllToUnAvailable() {
            lock (drivesLock) {
                foreach (KeyValuePair<string, DriveStatusInfo> pair in drivesByName) {
                    pair.Value.IsAvailable = false;
                }
            }
        }
        
	/// <summary>
	/// Iterates through every drive on the system and calls UpdateDrive();
	/// </summary>
        public void UpdateAllDrives() {
            // Runs under the lock, so no reader sees every drive unavailable in between; drives no
            // longer present stay in the dictionary marked unavailable rather than being removed.
            lock (drivesLock) {
                SetAllToUnAvailable();
                foreach (var d in DriveInfo.GetDrives()) {
                    UpdateDrive(d);
                }
            }
        }

	/// <summary>
	/// Returns the user friendly name of the given drive (looked up by the first 2 chars of the string passed in), or "DSK" if the drive is not known.
	/// </summary>
	/// <param name="driveName">The Name of the drive in question.</param>
        public string DriveNameToDeviceName(string driveName) {
            lock (drivesLock) {
                DriveStatusInfo drive;
                // KeyFromName throws on names shorter than two characters and on null.
                if (drivesByName.TryGetValue(KeyFromName(driveName), out drive))
                    return drive.UserName;
            }
            return unknown;
        }

        /// <summary>
        /// Returns a copied list of the available drives.
        /// </summary>
        public List<DriveStatusInfo> AvailableDevices()
        {
                lock (drivesLock)
                {
		    // Recomputes availability on every call, so the result reflects readiness now, not at
		    // the last update.
		    drivesByName.Values.ForEach(d => d.IsAvailable = CalcIsDriveAvailable(d.SystemDriveInfo));
                    return drivesByName.Values.Where(d => d.IsAvailable).ToList();
                }
        }
	/// <summary>
	/// Updates the Dictionary of all drives. If the drive code is not already in the dictionary a new DriveStatusInfo is put into it with a user friendly name and availability. 
        /// If the drive already exists it is updated with the new drive information and its availability.
	/// </summary>
	/// <param name="drive">DriveInfo containing drive information that is used to execute necessary actions.</param>
        private void UpdateDrive(DriveInfo drive)
        {    
            try
            {
                // Guarded so DriveType, Name and IsReady are only queried when the message will be
                // written; IsReady may touch the device.
                if (DriveTraceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DriveTraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}",
                        drive.DriveType, drive.Name, drive.IsReady);
                }
                string key = KeyFromName(drive.Name);
                if (drivesByName.ContainsKey(key))
                {
                    // The user name is kept from first sight, so a drive keeps its label across
                    // updates even if its type changes.
                    drivesByName[key].SystemDriveInfo = drive;
                    drivesByName[key].IsAvailable = CalcIsDriveAvailable(drive);
                    DriveTraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
                        drivesByName[key].SystemDriveInfo.Name, drivesByName[key].UserName, drivesByName[key].IsAvailable);
                }
                else
                {
                    var driveStatusInfo = new DriveStatusInfo(drive) {
                        UserName = CalcUserDriveName(drive),
                        IsAvailable = CalcIsDriveAvailable(drive)
                    };
                    // Caller must hold drivesLock; UpdateAllDrives takes it.
                    drivesByName[key] = driveStatusInfo;
                    DriveTraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}",
                        driveStatusInfo.SystemDriveInfo.Name, driveStatusInfo.UserName);
                }

            }
            catch (Exception ex)
            {
                // One failing drive is logged and skipped so the rest still update.
                DriveTraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

	/// <summary>
	/// Returns the user friendly drive type name of the translated DriveType
	/// </summary>
	/// <param name="driveType">An Enum of type DriveType which idenifies a disk device as a fixed, removable, network, or CDRom type. </param>
	private string DriveIndexType(DriveType driveType) {
		switch (driveType) {
		    case DriveType.Fixed:
			return hardDrive;
		    case DriveType.Network: 
			return "NET";
		    case DriveType.Removable: 
			return "USB";
		    case DriveType.CDRom: 
			return "CD";
		    default :
			return unknown;
		}
	}
	/// <summary>
	/// Returns a user friendly drive name(ex: the name after we convert from the C:/ format) based on the DriveType passed in. If the drive is a Fixed type drive calculates the user friendly name based on it's fixed type. (Primary, Partition,Normal)
	/// </summary>
	/// <param name="drive">A DriveInfo object of the drive we're checking.</param>
	private string CalcUserDriveName(DriveInfo drive) {
            // Index is the count of known drives of this type plus one, so labels number from 1 in
            // order of discovery, e.g. two USB drives already known gives "USB3". Drives never
            // leave the dictionary, so numbers are not reused.
            var index = CalcNextDriveIndex(drive.DriveType) + 1;
	    if (drive.DriveType == DriveType.Fixed) {
		// Requires FindSystemDrives to have run; otherwise PrimaryDrive throws
		// NullReferenceException, which UpdateDrive catches and logs.
		if (ProcessUtil.IsOnAConsole && drive.Name == PrimaryDrive) {
                    return cDriveLabel;
		} else if (drive.Name == PartitionDrive) {
		    return hardDrive;
		}
	      	// Reached only for fixed drives other than the system and partition disks, which still
	      	// consume index numbers.
	      	return $"{hardDrive}{index}";
	    }
            return $"{DriveIndexType(drive.DriveType)}{index}";
        }
        /// <summary>
        /// Returns the count of the number of drives in the list drivesByName with the given driveType passed in.
        /// </summary>
        /// <param name="driveType">The DriveType of the drive being updated.</param>
        private int CalcNextDriveIndex(DriveType driveType) {
            return drivesByName.Values.Count(status => status.AddedDriveType == driveType);
        }
	/// <summary>
	/// Returns a boolean of whether or not the drive passed in is vaild and should be displayed to the end user.
	/// </summary>
	/// <param name="drive">A DriveInfo object of the drive we're checking.</param>
	private bool CalcIsDriveAvailable(DriveInfo drive) {
	    try {
		var removable = drive.DriveType == DriveType.Removable;
                bool fixeddrive;
                if (ProcessUtil.IsOnAConsole) {
                    // On a console the only fixed drive offered is the partition disk.
                    fixeddrive = (drive.DriveType == DriveType.Fixed && drive.Name == partitionDisk.Name);
                }
                else {
                    // Off a console a fixed drive counts only when its root directory is not
                    // read-only.
                    fixeddrive = (drive.DriveType == DriveType.Fixed && (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
                }
                var network = drive.DriveType == DriveType.Network;
                // IsReady is tested last, so the drive is only queried when its type qualifies; CD
                // and unknown types are never available.
                return (removable || fixeddrive || network) && drive.IsReady;
	    }
	    catch (Exception) {
		// Any failure reading the drive is treated as unavailable.
		return false;
	    }
        }

        /// <summary>
        /// Converts the Name of a drive to a key. 
        /// </summary>
        /// <param name="name">The Name of the drive.</param>
        /// <returns>A key of the drive for accessing the drive information.</returns>
        private string KeyFromName(string name)
        {
            // Uses the letter and colon, e.g. "D:\" gives "D:", so names with or without a
            // trailing slash find the same entry.
            return name.Substring(0,2).ToUpperInvariant();
        }

    }
}
