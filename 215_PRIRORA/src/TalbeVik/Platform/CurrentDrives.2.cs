namespace PRIRORA.TalbeVik.Platform
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;

	using PRIRORA.Severity;
	using PRIRORA.TalbeVik;
	using PRIRORA.TalbeVik.Platform.FileSystem;

	using PRIRORA.UtilsLib;

	/// <summary>
	/// Maintains the list of available drives, and information about them.
	/// </summary>
	/// <remarks>
	/// The 'current' list of drives is updated when <see cref="UpdateStatus"/> is called.
	/// This class maintains the list of drives in a thread-safe manner.
	/// </remarks>
	internal class CurrentDrives
	{
		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("CurrentDrives");

		private const string IdePrefix = "HD";

		private const string LocalUserDrivePrefix = "SYS";
		
		private const string RemovablePrefix = "USB";
		
		private const string LanPrefix = "NET";
		
		private const string CdPrefix = "CD";

		private const string UnknownPrefix = "DSK";

		private DriveInfo systemDrive, localDrive;

		/// <summary>
		/// Holds the list of current drives. Keyed by 2-character drive name e.g. "C:".
		/// </summary>
		private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();

		/// <summary>
		/// Identifies the device used by the OS to boot from.
		/// </summary>
		public string SystemDriveName
		{
			get { return this.systemDrive.Name; }
		}

		/// <summary>
		/// Identifies the device used on SNP platforms to store the user,s configuration.
		/// </summary>
		public string WorkingDriveName
		{
			get { return this.localDrive.Name; }
		}

		/// <summary>
		/// Locates the system drive and the working drive.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the C: Drive cannot be found.</exception>
		public void Initialize()
		{
			var sys = DriveInfo.GetDrives();

			int index = Array.FindIndex(sys, d => d.Name == "C:\\");

			if (index >= 0)
			{
				this.systemDrive = sys[index];

				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Snp && index + 1 < sys.Length)
				{
					// On Snp the working drive is taken as the entry directly after C: in the
					// order DriveInfo.GetDrives returns them.
					this.localDrive = sys[index + 1];
				}
				else
				{
					// On other platforms the working drive is C:, so both drive-name properties
					// report "C:\".
					this.localDrive = this.systemDrive;
				}
			}
			else
			{
				CurrentDrives.TraceSource.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");

				throw new InvalidOperationException("Cannot find C: disk drive!");
			}
		}

		public void ResetStatus()
		{
			lock (this.drives)
			{
				foreach (var drive in this.drives)
				{
					drive.Value.IsAvailable = false;
				}
			}
		}

		/// <summary>
		/// Updates the availability status of all known drives.
		/// </summary>
		public void UpdateStatus()
		{
			// Drives that are no longer reported keep their dictionary entry and label but stay
			// marked unavailable.
			lock (this.drives)
			{
				this.ResetStatus();
				foreach (var driveInfo in DriveInfo.GetDrives())
				{
					this.UpdateDrive(driveInfo);
				}
			}
		}

		/// <summary>
		/// Retrieves the user-friendly name for the specified drive.
		/// </summary>
		/// <param name="driveName">The data-model name of the drive e.g. "C:".</param>
		/// <returns>User-friendly name for the drive e.g. HD or USB1.</returns>
		public string GetUserName(string driveName)
		{
			lock (this.drives)
			{
				// Only the first two characters form the key, so "C:\" and "C:" find the same
				// entry. A name shorter than two characters throws.
				if (this.drives.TryGetValue(GetLastChar(driveName), out var driveStatus))
				{
					return driveStatus.UserName;
				}
			}

			// A drive that has never been seen is labelled with the generic prefix rather than
			// failing.
			return UnknownPrefix;
		}

		/// <summary>
		/// Retrieves the available drives.
		/// </summary>
		/// <returns>Drive collection.</returns>
		public List<DriveStatusInfo> GetAvailableDrives()
		{
			lock (this.drives)
			{
				// Availability is checked again here because readiness can change between
				// UpdateStatus calls, for example when media is removed.
				this.drives.Values.ForEach(j => j.IsAvailable = IsDriveAvailable(j.SystemDriveInfo));

				return this.drives.Values.Where(j => j.IsAvailable).ToList();
			}
		}

		/// <summary>
		/// Adds or updates the specified drive in the model.
		/// </summary>
		/// <param name="driveInfo">Drive information.</param>
		private void UpdateDrive(DriveInfo driveInfo)
		{
			try
			{
				if (CurrentDrives.TraceSource.Switch.ShouldTrace(TraceEventType.Information))
				{
					CurrentDrives.TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", driveInfo.DriveType, driveInfo.Name, driveInfo.IsReady);
				}

				string cutLetter = GetLastChar(driveInfo.Name);

				// An existing entry keeps its UserName, so a drive's label stays the same across
				// updates.
				if (this.drives.ContainsKey(cutLetter))
				{
					this.drives[cutLetter].SystemDriveInfo = driveInfo;
					this.drives[cutLetter].IsAvailable = IsDriveAvailable(driveInfo);

					CurrentDrives.TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", this.drives[cutLetter].SystemDriveInfo.Name, this.drives[cutLetter].UserName, this.drives[cutLetter].IsAvailable);
				}
				else
				{
					// The name is generated before the entry is added, so the count in CountSuffix
					// does not include this drive.
					var drive = new DriveStatusInfo(driveInfo) { UserName = GenerateName(driveInfo), IsAvailable = IsDriveAvailable(driveInfo) };
					this.drives[cutLetter] = drive;

					CurrentDrives.TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", drive.SystemDriveInfo.Name, drive.UserName);
				}
			}
			catch (Exception ex)
			{
				// A drive that throws is logged and skipped, so the other drives are still
				// updated.
				CurrentDrives.TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
			}
		}

		private string GenerateNamePrefix(DriveType driveType)
		{
			switch (driveType)
			{
				case DriveType.Fixed:
					return IdePrefix;
				case DriveType.Network:
					return LanPrefix;
				case DriveType.Removable:
					return RemovablePrefix;
				case DriveType.CDRom:
					return CdPrefix;
				default:
					return UnknownPrefix;
			}
		}

		/// <summary>
		/// Generates a name to be used to identify the specified drive to the user.
		/// </summary>
		/// <param name="d">Drive.</param>
		/// <returns>User-friendly name e.g. HD</returns>
		private string GenerateName(DriveInfo d)
		{
			// Entries are never removed, so the count includes drives that have since gone away
			// and their numbers are not reused. For example, with USB1 known and now absent, a new
			// removable drive becomes USB2.
			int num = this.CountSuffix(d.DriveType) + 1;

			if (d.DriveType == DriveType.Fixed)
			{
				// On Snp, C: is labelled SYS and the working drive is labelled plain HD, with no
				// number.
				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Snp && d.Name == this.SystemDriveName)
				{
					return LocalUserDrivePrefix;
				}

				if (d.Name == this.WorkingDriveName)
				{
					return IdePrefix;
				}

				// The number counts every known fixed drive, including C:. For example, with C:
				// already known, D: becomes HD2.
				return IdePrefix + num;
			}

			return this.GenerateNamePrefix(d.DriveType) + num;
		}

		/// <summary>
		/// Counts the number of known drives of the specified type.
		/// </summary>
		/// <param name="driveType">Drive type.</param>
		/// <returns>Count.</returns>
		private int CountSuffix(DriveType driveType)
		{
			return this.drives.Values.Count(driveStatus => driveStatus.AddedDriveType == driveType);
		}

		/// <summary>
		/// Determines whether the specified drive can be presented to the user as available.
		/// </summary>
		/// <param name="driveInfo">Drive information.</param>
		/// <returns>True if the drive is available else False.</returns>
		private bool IsDriveAvailable(DriveInfo driveInfo)
		{
			try
			{
				// removable drives are shown
				bool isCandidateUsb = driveInfo.DriveType == DriveType.Removable;

				// on SNP platforms Windows boots off C:, and the user configuration lives on the working drive,
				// so only the working drive is shown
				bool isCandidateIde;

				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Snp)
				{
					// On Snp, only the working drive is offered among fixed drives.
					isCandidateIde = driveInfo.DriveType == DriveType.Fixed && driveInfo.Name == this.localDrive.Name;
				}
				else
				{
					// Elsewhere, any fixed drive whose root directory is not read-only is offered.
					isCandidateIde = driveInfo.DriveType == DriveType.Fixed && (driveInfo.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
				}

				// Options requires the PCLANHOME drive to be shown.
				bool isCandidateLan = driveInfo.DriveType == DriveType.Network;

				// IsReady is false for a drive with no media, so such a drive is never offered.
				return (isCandidateUsb || isCandidateIde || isCandidateLan) && driveInfo.IsReady;
			}
			catch (Exception)
			{
				// Any failure while querying the drive, such as reading the attributes of a drive
				// that is not ready, counts as unavailable.
				return false;
			}
		}

		private string GetLastChar(string driveName)
		{
			// Returns the first two characters, such as "C:" from "C:\", despite the method's
			// name.
			return driveName.Substring(0, 2).ToUpperInvariant();
		}
	}
}
