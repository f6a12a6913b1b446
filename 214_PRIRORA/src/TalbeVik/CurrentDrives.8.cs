using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
	internal class CurrentDrives
	{
		const string SystemDriveId = "SYS";

		const string HardDiskId = "HD";

		const string DefaultDiskId = "DSK";

		DriveInfo systemDrive;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("CurrentDrives", true);

		DriveInfo userDrive;

		public string SystemDriveName
		{
			get { return this.systemDrive.Name; }
		}

		public string UserDriveName
		{
			get { return this.userDrive.Name; }
		}

		public void FindSystemDrives()
		{
			DriveInfo[] drives = DriveInfo.GetDrives();
			// A system disk is only ever the drive named C:\; if none exists this method throws
			// and both drive name properties stay unusable.
			int systemDiskIndex = Array.FindIndex(drives, IsSystemDisk);

			if (systemDiskIndex >= 0)
			{
				this.systemDrive = drives[systemDiskIndex];
				if (ProcessUtil.ListNetwork && systemDiskIndex + 1 < drives.Length)
				{
					// Only used when ListNetwork is set and a drive is listed right after C:\;
					// otherwise the system drive is used.
					this.userDrive = drives[systemDiskIndex + 1];
				}
				else
				{
					// Without ListNetwork the system drive doubles as the user drive, so
					// ResolveUserName labels it plain HD rather than SYS.
					this.userDrive = this.systemDrive;
				}
			}
			else
			{
				Console.WriteLine(@"Cannot find system disk!");
				throw new InvalidOperationException("Cannot find system disk!");
			}
		}

		readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();

		readonly object drivesLock = new object();

		public void MarkAllUnavailable()
		{
			lock (this.drivesLock)
			{
				foreach (KeyValuePair<string, DriveStatusInfo> pair in this.drives)
				{
					pair.Value.IsAvailable = false;
				}
			}
		}

		public void UpdateDrives()
		{
			// Update any drives that are in the list, and mark non-existents as unavailable.
			DriveInfo[] allDrives;
			lock(this.drivesLock)
			{
				MarkAllUnavailable();
				allDrives = DriveInfo.GetDrives();

				foreach (DriveInfo type in allDrives)
				{
					this.UpdateDrive(type);
				}
			}
		}

		public string GetDriveUserName(string path)
		{
			lock (this.drivesLock)
			{
				DriveStatusInfo drive;
				if (this.drives.TryGetValue(this.GetDriveId(path), out drive))
				{
					return drive.UserName;
				}
			}
			// Unknown drives get DSK rather than an error.
			return DefaultDiskId;
		}

		public List<DriveStatusInfo> GetAvailableDrives()
		{
			lock (this.drivesLock)
			{
			    return this.drives.Values.Where(IsAvailable).ToList();
			}
		}

		private void UpdateDrive(DriveInfo driveInfo)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", driveInfo.DriveType, driveInfo.Name, driveInfo.IsReady);

			// Entries are keyed by the first two characters of the root, e.g. "C:", so a drive
			// seen again keeps the label it got first.
			string id = this.GetDriveId(driveInfo.Name);
			if (this.drives.ContainsKey(id))
			{
				this.drives[id].SystemDriveInfo = driveInfo;
				this.drives[id].IsAvailable = this.IsDriveAvailable(driveInfo);

				trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", this.drives[id].SystemDriveInfo.Name, this.drives[id].UserName, this.drives[id].IsAvailable);
			}
			else
			{
				DriveStatusInfo drive = new DriveStatusInfo(driveInfo);
				drive.UserName = this.ResolveUserName(driveInfo);
				drive.IsAvailable = this.IsDriveAvailable(driveInfo);
				this.drives[id] = drive;

				trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", drive.SystemDriveInfo.Name, drive.UserName);
			}
		}

		private string GetDriveTypePrefix(DriveType driveType)
		{
			switch (driveType)
			{
				case DriveType.CDRom:
					return "CD";
				case DriveType.Fixed:
					return HardDiskId;
				case DriveType.Network:
					return "NET";
				case DriveType.Removable:
					return "USB";
				default:
					return DefaultDiskId;
			}
		}

		// Method to resolve the UserName of a drive, e.g. HD1
		// Pre-conditions: None.
		// Params: drive
		// Post-conditions: None.
		// Resolves the UserName of the drive. The number after the drive type counts the drives of that type
		// already known, starting from 1.
		// Returned: A string in the form of a drive, e.g. HD1.
		private string ResolveUserName(DriveInfo driveInfo)
		{
			// Counts existing entries of the same type, so labels depend on enumeration order: the
			// second removable drive added becomes USB2.
			int index = this.CountDrivesOfType(driveInfo.DriveType) + 1;

			if (driveInfo.DriveType == DriveType.Fixed)
			{
				if (ProcessUtil.ListNetwork && driveInfo.Name == this.SystemDriveName)
				{
					return CurrentDrives.SystemDriveId;
				}
				else if (driveInfo.Name == this.UserDriveName)
				{
					return HardDiskId;
				}
				else
				{
					return HardDiskId + index;
				}
			}
			else
			{
				return this.GetDriveTypePrefix(driveInfo.DriveType) + index;
			}
		}

		int CountDrivesOfType(DriveType driveType)
		{
			int count = this.drives.Values.Count(rd => rd.AddedDriveType == driveType);
			return count;
		}

		// Corner case handler for Systems with two drives having C:\ and D:\ drives
		private bool IsDriveAvailable(DriveInfo driveInfo)
		{
			bool removable = driveInfo.DriveType == DriveType.Removable;
			bool fixedDrive;

			// With ListNetwork only the user drive counts as a usable fixed drive; otherwise any
			// ready fixed drive whose root is not read-only does.
			if (ProcessUtil.ListNetwork)
			{
				fixedDrive = driveInfo.DriveType == DriveType.Fixed && driveInfo.Name == this.userDrive.Name;
			}
			else
			{
				fixedDrive = driveInfo.DriveType == DriveType.Fixed && driveInfo.IsReady && ((driveInfo.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
			}

			bool network = driveInfo.DriveType == DriveType.Network;

			// CD and unknown drive types are never available, whatever their ready state.
			return (removable || fixedDrive || network) && driveInfo.IsReady;
		}

		private string GetDriveId(string path)
		{
			// Throws for paths shorter than two characters.
			return path.Substring(0, 2).ToUpperInvariant();
		}

		static bool IsSystemDisk(DriveInfo driveInfo)
		{
			return driveInfo.Name == @"C:\";
		}

		static bool IsAvailable(DriveStatusInfo drive)
		{
			return drive.IsAvailable;
		}
	}
}
