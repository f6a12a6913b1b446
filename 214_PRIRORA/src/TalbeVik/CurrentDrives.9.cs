/*
 * Keeps a table of the machine's drives, keyed by an upper-case two-character device id such as
 * "E:", with a short display name and an availability flag for each. Initialize chooses C: as the
 * system drive and also picks a working drive. It must run before any other call, because naming
 * and availability checks read both drives. UpdateDeviceProperties rescans under the lock: it
 * first clears every availability flag, then refreshes or adds one entry per drive, and it never
 * removes entries. The lookup methods read the table under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
#pragma warning disable 0436
namespace PRIRORA.TalbeVik
{
	internal class CurrentDrives
	{
		private static readonly SeverityTraceSource _trace = new SeverityTraceSource("CurrentDrives", true);

		private DriveInfo _sysDrive;

		private DriveInfo _workDrive;

		public string ExternalDrive
		{
			get
			{
				return this._sysDrive.Name;
			}
		}

		public string InvokePath
		{
			get
			{
				return this._workDrive.Name;
			}
		}

		public void Initialize()
		{
			DriveInfo[] current = DriveInfo.GetDrives();
			// The match is exact and case-sensitive on the root name "C:\", so a drive reported as
			// "c:\" is not found.
			int num = Array.FindIndex<DriveInfo>(current, (DriveInfo d) => d.Name == "C:\\");
			if (num >= 0)
			{
				this._sysDrive = current[num];
				if (ProcessUtil.IsOnAConsole && num + 1 < current.Length)
				{
					// On a console the working disk is taken to be the drive listed right after
					// C:; if C: is last, C: itself is used.
					this._workDrive = current[num + 1];
				}
				else
				{
					// Off a console, or when C: is listed last, the system and working drives are
					// the same object.
					this._workDrive = this._sysDrive;
				}
			}
			else
			{
				Console.WriteLine("Cannot find system disk!");
				// The message goes to the console before the exception is thrown.
				throw new InvalidOperationException("Cannot find system disk!");
			}
		}

		public void MarkNotAvailable()
		{
			// Reentry from UpdateDeviceProperties is fine because Monitor locks are reentrant on
			// the same thread.
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this._driveDictLock, ref lockTaken);
				foreach (KeyValuePair<string, DriveStatusInfo> keyValuePair in this._drivesInfo)
				{
					keyValuePair.Value.IsAvailable = false;
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this._driveDictLock);
				}
			}
		}

		public void UpdateDeviceProperties()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this._driveDictLock, ref lockTaken);
				// Clearing all flags first means drives missing from this scan stay in the table
				// as unavailable.
				this.MarkNotAvailable();
				foreach (DriveInfo drive in DriveInfo.GetDrives())
				{
					this.UpdateDrive(drive);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this._driveDictLock);
				}
			}
		}

		public string GetAbbrevriatedNameByDeviceId(string deviceId)
		{
			lock (this._driveDictLock)
			{
				DriveStatusInfo dsi;
				// The argument may be a full path such as "e:\data", because only its first two
				// characters, upper-cased, are used as the key.
				if (this._drivesInfo.TryGetValue(CurrentDrives.GetDeviceIdFromDevicePath(deviceId), out dsi))
				{
					return dsi.UserName;
				}
			}
			// Unknown devices get the generic "DSK" name.
			return "DSK";
		}

		public List<DriveStatusInfo> GetAvailableDrivesInfo()
		{
			lock (this._driveDictLock)
			{
				// ToList copies the matching entries, so callers can iterate after the lock is
				// released.
				return (from dsi in this._drivesInfo.Values
				where dsi.IsAvailable
				select dsi).ToList<DriveStatusInfo>();
			}
		}

		/// <summary>
		/// Callers must hold _driveDictLock. An existing entry keeps its original UserName and only
		/// gets its drive object and availability refreshed.
		/// </summary>
		private void UpdateDrive(DriveInfo drive)
		{
			CurrentDrives.TraceEvent("UpdateDrive called with type={0} name={1} isready={2}", new object[]
			{
				drive.DriveType,
				drive.Name,
				drive.IsReady
			});
			string deviceId = CurrentDrives.GetDeviceIdFromDevicePath(drive.Name);
			if (this._drivesInfo.ContainsKey(deviceId))
			{
				this._drivesInfo[deviceId].SystemDriveInfo = drive;
				this._drivesInfo[deviceId].IsAvailable = this.IsDriveAllowedToInvoke(drive);
				CurrentDrives.TraceEvent("UpdateDrive updated {0} {1} {2}", new object[]
				{
					this._drivesInfo[deviceId].SystemDriveInfo.Name,
					this._drivesInfo[deviceId].UserName,
					this._drivesInfo[deviceId].IsAvailable
				});
				return;
			}
			DriveStatusInfo dsi = new DriveStatusInfo(drive);
			dsi.UserName = this.GetShortDriveName(drive);
			dsi.IsAvailable = this.IsDriveAllowedToInvoke(drive);
			this._drivesInfo[deviceId] = dsi;
			CurrentDrives.TraceEvent("UpdateDrive added {0} {1}", new object[]
			{
				dsi.SystemDriveInfo.Name,
				dsi.UserName
			});
		}

		private string GetDriveTypePrefix(DriveType type)
		{
			switch (type)
			{
			case DriveType.Removable:
				return "USB";
			case DriveType.Fixed:
				return "HD";
			case DriveType.Network:
				return "NET";
			case DriveType.CDRom:
				return "CD";
			default:
				return "DSK";
			}
		}

		private string GetShortDriveName(DriveInfo drive)
		{
			// The number is one more than the entries already recorded with this type. For
			// example, with two removable drives stored, a third becomes "USB3".
			int count = this.CountDrivesOfSameType(drive.DriveType) + 1;
			if (drive.DriveType == DriveType.Fixed)
			{
				if (ProcessUtil.IsOnAConsole && drive.Name == this.ExternalDrive)
				{
					return "SYS";
				}
				// Off a console, InvokePath is C:, so C: is named plain "HD" there.
				if (drive.Name == this.InvokePath)
				{
					return "HD";
				}
				return "HD" + count;
			}
			else
			{
				return this.GetDriveTypePrefix(drive.DriveType) + count;
			}
		}

		private int CountDrivesOfSameType(DriveType type)
		{
			int sameDriveTypeCount = (from dsi in this._drivesInfo.Values
			where dsi.AddedDriveType == type
			select dsi).Count<DriveStatusInfo>();
			return sameDriveTypeCount;
		}

		private bool IsDriveAllowedToInvoke(DriveInfo drive)
		{
			bool isRemovableAllowedToInvoke = drive.DriveType == DriveType.Removable;
			bool isNetworkAccessStorage;
			if (ProcessUtil.IsOnAConsole)
			{
				isNetworkAccessStorage = (drive.DriveType == DriveType.Fixed && drive.Name == this._workDrive.Name);
			}
			else
			{
				// Off a console, any ready fixed drive whose root is not read-only counts as usable.
				isNetworkAccessStorage = (drive.DriveType == DriveType.Fixed && drive.IsReady && (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
			}
			bool isSharedFolderNetworkDrve = drive.DriveType == DriveType.Network;
			// Every accepted type must also report IsReady.
			return (isRemovableAllowedToInvoke || isNetworkAccessStorage || isSharedFolderNetworkDrve) && drive.IsReady;
		}

		private static string GetDeviceIdFromDevicePath(string drivePath)
		{
			// This throws for a path shorter than two characters.
			return drivePath.Substring(0, 2).ToUpperInvariant();
		}

		private static void TraceEvent(string value, params object[] args)
		{
			((TraceSource)CurrentDrives._trace).TraceEvent(TraceEventType.Verbose, 0, value, args);
		}

		private readonly Dictionary<string, DriveStatusInfo> _drivesInfo = new Dictionary<string, DriveStatusInfo>();

		private readonly object _driveDictLock = new object();
	}
}
