#region Using declarations

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Options;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.TalbeVik.Platform
{
	internal class OptionsSetDirectoryManager
	{
		private const string SystemDriveUserName = "SYS";
		private const string HardDrivePrefix = "HD";
		private const string DefaultPrefix = "DSK";

		private readonly Dictionary<string, DriveStatusInfo> driveStatus = new Dictionary<string, DriveStatusInfo>();
		private readonly object driveStatusLock = new object();

		public OptionsSetDirectoryManager()
		{
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("CurrentDrives");

		private System.IO.DriveInfo systemDrive;
		private System.IO.DriveInfo primaryHardDrive;

		public string ShowSymbol => systemDrive.Name;

		public string DeployMenu => primaryHardDrive.Name;


		public void PublishPartition()
		{
			System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
			// Drive roots from DriveInfo.GetDrives end in a backslash, so the system drive is
			// matched by its full root "C:\".
			int cIndex = Array.FindIndex(drives, d => d.Name == "C:\\");
			if (cIndex >= 0)
			{
				// Both fields are set only here, so this must run before ShowSymbol, DeployMenu,
				// availability checks or naming of fixed drives.
				systemDrive = drives[cIndex];
				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Live && cIndex + 1 < drives.Length)
				{
					// workaround for Live to work, where we report 'C:' -> 'DSK00', and we want 'HD00' = 'D:'
					primaryHardDrive = drives[cIndex + 1];
				}
				else
				{
					primaryHardDrive = systemDrive;
				}
			}
			else
			{
				trace.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
				// Missing C: is fatal: no drive can be named or checked without the system and
				// primary drives.
				throw new InvalidOperationException("Cannot find C: disk drive!");
			}
		}

		public void RemoveTeltanex()
		{
			// mark all as unavailable
			lock (driveStatusLock)
			{
				foreach (KeyValuePair<string, DriveStatusInfo> pair in driveStatus)
				{
					pair.Value.IsAvailable = false;
				}
			}
		}

		/// <summary>
		/// Every entry is first marked unavailable, so drives that are no longer listed stay in the
		/// map but drop out as unavailable.
		/// </summary>
		public void UncheckQueue()
		{
			// mark all as unavailable
			RemoveTeltanex();

			lock (driveStatusLock)
			{
				System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
				foreach (System.IO.DriveInfo driveInfo in drives)
				{
					UpdateDrive(driveInfo);
				}
			}
		}

		public string QuoteProject(string driveName)
		{
			lock (driveStatusLock)
			{
				// Lookup goes by the first two characters, so "D:" and "D:\" find the same entry;
				// an unknown drive gets "DSK".
				if (driveStatus.TryGetValue(GetDriveKey(driveName), out DriveStatusInfo data))
				{
					return data.UserName;
				}
			}
			return DefaultPrefix;
		}

		public List<DriveStatusInfo> SearchProject()
		{
			lock (driveStatusLock)
			{
				// Availability is recomputed from the stored DriveInfo, so the list reflects
				// readiness now, not at the last full scan.
				driveStatus.Values.ForEach(RefreshAvailability);
				return driveStatus.Values.Where(data => data.IsAvailable).ToList();
			}
		}
		
		#region update drive structure

		/// <summary>
		/// Callers must hold driveStatusLock; the map is read and written here without taking it.
		/// </summary>
		private void UpdateDrive(System.IO.DriveInfo driveInfo)
		{
			try
			{
				if (trace.Switch.ShouldTrace(TraceEventType.Information))
				{
					trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", driveInfo.DriveType,
					                 driveInfo.Name, driveInfo.IsReady);
				}

				string key = GetDriveKey(driveInfo.Name);
				// A known drive keeps its first user name; only its DriveInfo and availability
				// change.
				if (driveStatus.ContainsKey(key))
				{
					// update existing
					driveStatus[key].SystemDriveInfo = driveInfo;
					driveStatus[key].IsAvailable = IsDriveAvailable(driveInfo);
					trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", driveStatus[key].SystemDriveInfo.Name,
					                 driveStatus[key].UserName, driveStatus[key].IsAvailable);
				}
				else
				{
					// this is a new drive, we need to generate a meaningful username for it
					DriveStatusInfo newDrive = new DriveStatusInfo(driveInfo);
					newDrive.UserName = GenerateUserName(driveInfo);
					newDrive.IsAvailable = IsDriveAvailable(driveInfo);
					driveStatus[key] = newDrive;
					trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", newDrive.SystemDriveInfo.Name,
					                 newDrive.UserName);
				}
			}
			catch (System.Exception e)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", e);
				// we want to handle all exceptions within this method, as a mechanism to 
				// isolate individual drives from affecting others.
			}
		}

		private string GetDriveTypePrefix(System.IO.DriveType type)
		{
			switch (type)
			{
				case System.IO.DriveType.Fixed:
					return HardDrivePrefix;
				case System.IO.DriveType.Network:
					return "NET";
				case System.IO.DriveType.Removable:
					return "USB";
				case System.IO.DriveType.CDRom:
					return "CD";
				default:
					return DefaultPrefix;
			}
		}

		private string GenerateUserName(System.IO.DriveInfo driveInfo)
		{
			// Numbers come from how many drives of this type are already stored, so names depend
			// on discovery order: the second USB found is "USB2".
			int nc = CountDrivesOfType(driveInfo.DriveType) + 1;
			if (driveInfo.DriveType == System.IO.DriveType.Fixed)
			{
				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Live && driveInfo.Name == ShowSymbol)
				{
					return SystemDriveUserName; // note intentionally not HD00 - the special logic in the Client will detect this and change it appropriately
				}
				if (driveInfo.Name == DeployMenu)
				{
					// The primary hard drive gets a bare "HD", not a number.
					return HardDrivePrefix;
				}
				return HardDrivePrefix + nc;
			}
			return GetDriveTypePrefix(driveInfo.DriveType) + nc;
		}

		private int CountDrivesOfType(System.IO.DriveType type)
		{
			return driveStatus.Values.Count(data => data.AddedDriveType == type);
		}

		private bool IsDriveAvailable(System.IO.DriveInfo driveInfo)
		{
			try
			{
				// Only removable, network and qualifying fixed drives count, and only once ready;
				// CD and other types are never available.
				bool isRemovable = driveInfo.DriveType == System.IO.DriveType.Removable;
				bool isFixed;
				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Live)
				{
					// on Live the drives we expose to the client are:
					// USB, Network or 
					// the disk we tell the client is HD00 ( which is D: on the host )
					isFixed = driveInfo.DriveType == System.IO.DriveType.Fixed && driveInfo.Name == primaryHardDrive.Name;
				}
				else
				{
					// On workstation it is simple
					isFixed = driveInfo.DriveType == System.IO.DriveType.Fixed && (driveInfo.RootDirectory.Attributes & System.IO.FileAttributes.ReadOnly) == 0;
				}
				bool isNetwork = driveInfo.DriveType == System.IO.DriveType.Network;
				return (isRemovable || isFixed || isNetwork) && driveInfo.IsReady;
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion

		private string GetDriveKey(string driveName)
		{
			// Keys are the drive letter and colon, e.g. "E:\" gives "E:"; names shorter than two
			// characters throw.
			return driveName.Substring(0, 2).ToUpperInvariant();
		}

		private void RefreshAvailability(DriveStatusInfo data)
		{
			data.IsAvailable = IsDriveAvailable(data.SystemDriveInfo);
		}
	}
}
