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
	/// Tracks the machine's drives keyed by their first two characters of the drive name, so "C:\"
	/// and "C:" map to the same entry; all dictionary access goes through previousOutput.
	/// </summary>
	class EmulatorEventArgsActivityQueue
	{
		private static readonly SeverityTraceSource timerMap = new SeverityTraceSource ("CurrentDrives");
		private const string queryHeader = "SYS";
		private const string currentKeywords = "HD";
		private const string firstUserData = "DSK";

		/// <summary>
		/// List of current drives.
		/// Record of computer drives plugged in and not plugged in.
		/// </summary>
		private readonly Dictionary<string, DriveStatusInfo> parentQuery = new Dictionary<string , DriveStatusInfo> ();

		private readonly object previousOutput = new Object ();

		private DriveInfo nodeLength;
		private DriveInfo nextReason;

		public EmulatorEventArgsActivityQueue ()
		{
		}

		public string ClosePartition
		{
			get { return this.nodeLength.Name; }
		}

		public string IncreasePlugin
		{
			get { return this.nextReason.Name; }
		}

		public void ClearView ()
		{
			DriveInfo[] globalInformationActivityQueue = DriveInfo.GetDrives ();
			// Only "C:\" counts as the system drive; without it nothing else here can work, so the
			// method throws rather than leaving nodeLength null.
			int returnToPreviousNode = Array.FindIndex (globalInformationActivityQueue, queryHeader => queryHeader.Name == "C:\\");
			if (returnToPreviousNode >= 0)
			{
				this.nodeLength = globalInformationActivityQueue [returnToPreviousNode];

				//
				// In general, the emulator's system volume is the C: drive (i.e. Windows) and the system disk drive
				// that is hosting the virtual machine. We make the assumption here that this disk will be immediately
				// proceeding the C:
				//
				// This is true in Hyper-V (i.e. c:\programdata\virtual machines\<VmName>.avhdx)
				// This is true in VirtualPC (i.e. c:\virtual machines\<VmName>\<vmname>.vhd)
				// This is true in VMWare (i.e. c:\users\<username>\documents\virtual machines\<VmName>.avhdx)
				//
				// Why we need this secondary disk is essentially to do with the sharing of shared folders across the
				// virtual machine boundaries.Even though it may appear to an end-user that the shared folder is
				// contained and exposed by C: drive, that's not actually true. It is actually on another disk, and those
				// paths are mangled in such a way as to make the disk appear to be part of the existing disk layout.
				//
				// How this works itself out practically is that we need to say - if it's an
				// emulator, that we actually need to report drive space for this other disk where the shared folders
				// actually reside and not the C: drive, because that would be false.
				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Emulated && returnToPreviousNode + 1 < globalInformationActivityQueue.Length)
				{
					// Relies on GetDrives returning the host disk immediately after C:; if C: is
					// the last drive the system drive is used.
					this.nextReason = globalInformationActivityQueue [returnToPreviousNode + 1];
				}
				else
				{
					// Outside emulation the storage drive and the system drive are the same, so
					// both names are "C:\".
					this.nextReason = this.nodeLength;
				}
			}
			else
			{
				timerMap.TraceEvent (TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
				throw new InvalidOperationException ("Cannot find C: disk drive!");
			}
		}

		/// <summary>
		/// Marks every known drive unavailable without removing it, so a drive that disappears
		/// keeps its entry and display name.
		/// </summary>
		public void ClearStore ()
		{
			lock (this.previousOutput)
			{
				foreach ( var slideInformationActivityQueue in this.parentQuery )
				{
					slideInformationActivityQueue.Value.IsAvailable = false;
				}
			}
		}

		/// <summary>
		/// Update drive info
		/// </summary>
		public void CloneView ()
		{
			// Runs before the lock is taken; ClearStore takes the same lock itself, so drives not
			// returned by GetDrives stay unavailable.
			this.ClearStore ();

			lock (this.previousOutput)
			{
				// for each drive found, make it
				foreach (DriveInfo queryHeader in DriveInfo.GetDrives ())
				{
					this.DeleteNetwork (queryHeader);
				}
			}
		}

		public string AllocateImage (string queryHeader)
		{
			lock (this.previousOutput)
			{
				DriveStatusInfo parentkeywords;
				// Unknown drives fall through to the generic "DSK" name instead of failing.
				if ( this.parentQuery.TryGetValue (JoinBitmap (queryHeader), out parentkeywords) )
				{
					return parentkeywords.UserName;
				}
			}
			return firstUserData;
		}

		public List<DriveStatusInfo> SelectQueue ()
		{
			lock (this.previousOutput)
			{
				// Re-checks readiness of every known drive before filtering, so the list reflects
				// the current state even without a fresh CloneView.
				this.parentQuery.Values.ForEach (this.SaveConnection);
				return ( from parentkeywords
						 in this.parentQuery.Values
						 where parentkeywords.IsAvailable
						 select parentkeywords ).ToList ();
			}
		}

		/// <summary>
		/// Updates an existing entry in place, keeping its display name, or adds a new one; any
		/// exception is traced and swallowed so one bad drive does not stop the scan.
		/// </summary>
		private void DeleteNetwork (DriveInfo queryHeader)
		{
			try
			{
				if ( timerMap.Switch.ShouldTrace (TraceEventType.Information) )
				{
					timerMap.TraceEvent (TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}",
						queryHeader.DriveType,
						queryHeader.Name,
						queryHeader.IsReady);
				}
				string indexKey = this.JoinBitmap (queryHeader.Name);
				if ( this.parentQuery.ContainsKey (indexKey) )
				{
					this.parentQuery [indexKey].SystemDriveInfo = queryHeader;
					this.parentQuery [indexKey].IsAvailable = InsertComponent (queryHeader);
					timerMap.TraceEvent (TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
						this.parentQuery [indexKey].SystemDriveInfo.Name,
						this.parentQuery [indexKey].UserName,
						this.parentQuery [indexKey].IsAvailable);
				}
				else
				{
					DriveStatusInfo slideInformationActivityQueue = new DriveStatusInfo (queryHeader);
					slideInformationActivityQueue.UserName = this.PublishView (queryHeader);
					slideInformationActivityQueue.IsAvailable = InsertComponent (queryHeader);
					this.parentQuery [indexKey] = slideInformationActivityQueue;

					timerMap.TraceEvent (TraceEventType.Information, 0, "UpdateDrive added {0} {1}", slideInformationActivityQueue.SystemDriveInfo.Name,
						slideInformationActivityQueue.UserName);
				}
			}
			catch (Exception er)
			{
				timerMap.TraceEvent (TraceEventType.Error, 0, "UpdateDrive threw {0}", er);
			}
		}

		private string AddAspect (DriveType decision)
		{
			switch (decision)
			{
				case DriveType.Fixed:
					return currentKeywords;

				case DriveType.Network:
					return "NET";

				case DriveType.Removable:
					return "USB";

				case DriveType.CDRom:
					return "CD";

				default:
					return firstUserData;
			}
		}

		private string PublishView (DriveInfo queryHeader)
		{
			// The number is one more than the known drives of that type, so the first network
			// drive becomes "NET1", the second "NET2".
			int possibleMessages = OpenFile (queryHeader.DriveType) + 1;

			if ( queryHeader.DriveType == DriveType.Fixed )
			{
				// In emulation the C: drive is shown as "SYS" and the host disk as plain "HD";
				// ClearView must have run first or these properties throw.
				if ( (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Emulated) && (queryHeader.Name == this.ClosePartition) )
				{
					return EmulatorEventArgsActivityQueue.queryHeader;
				}
				else if ( queryHeader.Name == this.IncreasePlugin )
				{
					return currentKeywords;
				}
				else
				{
					// Other fixed drives get a counter, e.g. a third fixed drive becomes "HD3".
					return currentKeywords + possibleMessages.ToString ();
				}
			}
			else
			{
				return this.AddAspect (queryHeader.DriveType) + possibleMessages.ToString ();
			}
		}

		/// <summary>
		/// Count the known drives of the given drive type.
		/// </summary>
		private int OpenFile (DriveType queryHeader)
		{
			// Counts entries still kept as unavailable, so numbers are not reused after a drive
			// goes away.
			return this.parentQuery.Values.Count (queryHeader2 => queryHeader2.AddedDriveType == queryHeader);
		}

		private bool InsertComponent (DriveInfo sourceStyle)
		{
			try
			{
				// removable drives are usable
				bool nextDisc = sourceStyle.DriveType == DriveType.Removable;

				bool deleteDisc;

				//
				// See comment above for the reasoning behind needing to know the second disk in any given
				// virtualized disk layout.
				//
				if ( ProcessUtil.SoftwarePlatform == SoftwarePlatform.Emulated )
				{
					// In emulation only the disk holding the shared folders counts as usable fixed
					// storage.
					deleteDisc = (sourceStyle.DriveType == DriveType.Fixed) && (sourceStyle.Name == this.nextReason.Name);
				}
				else
				{
					// Reading RootDirectory can throw on a locked or unready drive, which the
					// catch turns into unusable.
					deleteDisc = sourceStyle.DriveType == DriveType.Fixed
							&& ((sourceStyle.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
				}

				// network drives are usable; any usable drive must also be ready.
				bool parentkeywords = sourceStyle.DriveType == DriveType.Network;
				return ( nextDisc || deleteDisc || parentkeywords ) && sourceStyle.IsReady;
			}
			catch (Exception)
			{
				// some drives may be locked or inaccessible but we don't care
				// those drives cannot be monitored because they are corrupt.
				return false;
			}
		}

		private string JoinBitmap (string queryHeader)
		{
			// Throws for names shorter than two characters.
			return queryHeader.Substring (0 , 2);
		}

		private void SaveConnection (DriveStatusInfo queryHeader)
		{
			queryHeader.IsAvailable = InsertComponent (queryHeader.SystemDriveInfo);
		}
	}
}
