using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    internal interface ITypedValue {
		TResult GetValue<TResult>();

        System.Type GetValueType();

        string GetValueText();
    }

    internal class TypedValue<T> : ITypedValue
    {
        private readonly T value;

		public TypedValue(T value)
        {
            this.value = value;
		}

		public TResult GetValue<TResult>()
        {
            // Succeeds only when TResult is exactly T. TypedValue<string>.GetValue<object>()
            // throws even though a string is an object.
            if ( this is TypedValue<TResult> typed) {
                return typed.value;
			}

			throw new InvalidCastException(string.Format("Cannot cast from type {0} to {1}", typeof(T), typeof(TResult)));
		}

		public System.Type GetValueType()
		{
			T current = value;
			// Returns the runtime type, which may derive from T. Throws NullReferenceException
			// when the held value is null.
			return current.GetType();
		}

		public string GetValueText()
        {
            T current = value;
            // Throws NullReferenceException when the held value is null.
            return current.ToString();
        }
    }

    internal static class LinkedListExtensions {
		public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
        {

            for (LinkedListNode<IPerformsInit> node = list.First; node != null; node = node.Next) {
                // The first match from the head wins. The comparison is ordinal and
                // case-sensitive.
                if (node.Value.Name == name) {
                    return node;
				}
			}

			return null;
		}
	}

	/// <summary>
    /// Maintains the state of the system drives as the system changes.
    /// See: http://msdn.microsoft.com/en-us/library/system.io.driveinfo.aspx
    /// </summary>
    internal class CurrentDrives
    {
        private const string SystemDrivePrefix = "SYS";
        private const string HardDrivePrefix = "HD";
        private const string DefaultDrivePrefix = "DSK";

        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CurrentDrives");
        private DriveInfo systemDrive;
        private DriveInfo dataDrive;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Initialize must run first. Until then this property throws, and so does
        /// ComputeFriendlyName. UpdateDrive catches that, so no drive gets added.
        /// </summary>
        public string SystemDriveName {
            get {
                return systemDrive.Name;
            }
        }

        public string DataDriveName {
            get {
                return dataDrive.Name;
            }
        }

		public void Initialize()
        {
            System.IO.DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();
            // Exact, case-sensitive match on the root name. If it is missing, the C: check below
            // throws.
            int index = Array.FindIndex(allDrives, t => t.Name == "C:\\");

            if (index >= 0) {
                systemDrive = allDrives[index];
                if (ProcessUtil.IsOnAConsole && index + 1 < allDrives.Length) {
                    // On a console the data drive is the entry right after C: in GetDrives order,
                    // or C: itself when no drive follows C: in that list.
                    dataDrive = allDrives[index + 1];
                } else {
                    dataDrive = systemDrive;
                }
			} else {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new System.InvalidOperationException("Cannot find C: disk drive!");
			}
		}

        /// <summary>
        /// This method needs to be called prior to when we ask the system for all drives and update our own 
        /// DriveStatusInfo drive list. DriveStatusInfo contains IsAvailable boolean flag where we mark drives 
        /// as available or unavailable. We monitor removable drives frequently via a timer thread that calls UpdateStatus. 
        /// Frequent calls to System.IO.DriveInfo.GetDrives() were throwing platform exceptions.
        /// So here we mark all known drives as not available and then use the GetDrives to mark any available drives
        /// as available. 
        /// </summary>
        public void ResetAvailability()
        {
            lock (syncRoot)
            {
                foreach (KeyValuePair<string, DriveStatusInfo> pair in drives)
                {
                    // Detached drives stay in the dictionary with IsAvailable false. On reattach
                    // they keep their key and friendly name.
                    pair.Value.IsAvailable = false;
                }
            }
        }

        public void UpdateStatus()
        {
            // The reset and the re-marking below run under one lock.
            lock (syncRoot)
            {
                this.ResetAvailability();
                foreach (System.IO.DriveInfo driveInfo in System.IO.DriveInfo.GetDrives())
                {
                    this.UpdateDrive(driveInfo);
                }
            }
        }

		public string GetFriendlyName(string driveName)
        {
            lock (syncRoot)
            {
                if (drives.TryGetValue(this.GetDriveKey(driveName), out DriveStatusInfo status))
                {
                    return status.UserName;
                }
            }

            // Unknown drives get "DSK" rather than null.
            return DefaultDrivePrefix;
        }

		public List<DriveStatusInfo> GetAvailableDrives()
        {
            lock (syncRoot)
            {
                // The list is copied under the lock. The DriveStatusInfo objects in it are the
                // tracked ones and keep changing on later updates.
                return drives.Values.Where(t => t.IsAvailable).ToList();
            }
        }

		/// <summary>
		/// Update the state of the drive being monitored / dispatched.
		/// </summary>
		/// <param name="drive">Drive instance to update state</param>
		private void UpdateDrive(System.IO.DriveInfo drive)
        {
            try
            {
                // This gets called a lot so check that we're tracing and that we care about the message.
                if (trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType, drive.Name, drive.IsReady);
                }

                // Lookup the drive by drive id (E.G. "C:") and update its properties, otherwise add a new 
                // drive monitor to our list. Drives that were updated have previously been marked as 
                // available=true. The UpdateStatus method marks all monitored drives as available=false, calls
                // GetDrives and then should find the ones that are still attached and triggers UpdateDrive
                // calls which flip the flag back to true.
                string key = this.GetDriveKey(drive.Name);

                if (this.drives.ContainsKey(key))
                {
                    this.drives[key].SystemDriveInfo = drive;
                    // Usability is recomputed on every pass, but the friendly name is kept from
                    // when the drive was first added.
                    this.drives[key].IsAvailable = this.IsDriveUsable(drive);

                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", this.drives[key].SystemDriveInfo.Name, this.drives[key].UserName, this.drives[key].IsAvailable);
                }
                else
                {
                    // Create a new monitor, add it to our drive list.
                    DriveStatusInfo status = new DriveStatusInfo(drive);

                    status.UserName = this.ComputeFriendlyName(drive);
                    status.IsAvailable = this.IsDriveUsable(drive);

                    this.drives[key] = status;

                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "UpdateDrive added {0} {1}", status.SystemDriveInfo.Name, status.UserName);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed per drive so the GetDrives loop goes on. A drive
                // that throws here keeps the false flag set by ResetAvailability.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

		/// <summary>
		/// Note: Until we are sure that the built-in removable drives(CF cards, SD cards, etc), stay with
		/// the USB prefix code.</summary>
		/// <param name="driveType">System drive type from DriveInfo.DriveType.</param>
		/// <returns>Prefix of the named drives.</returns>
		private string GetDrivePrefix(System.IO.DriveType driveType)
        {
            switch (driveType)
            {
                case System.IO.DriveType.Network:
                    return "NET";
                case System.IO.DriveType.Removable:
                    return "USB";
                case System.IO.DriveType.Fixed:
                    return HardDrivePrefix;
                case System.IO.DriveType.CDRom:
                    return "CD";
                default:
                    return DefaultDrivePrefix;
            }
        }

		/// <summary>
		/// Compute a suitable FriendlyName for the drive connected to the computer based on drive type (network, USB, etc)
		/// and system volume label.
		/// </summary>
		/// <param name="drive">Drive info to analyze.</param>
		/// <returns>Suitable user-visible name describing the drive.</returns>
		private string ComputeFriendlyName(System.IO.DriveInfo drive)
        {
            // Counts tracked drives of the same type before this one is added. With two USB drives
            // already known, the new one becomes "USB3". Entries are never removed, so numbers are
            // not reused.
            int number = this.CountDrives(drive.DriveType) + 1;

            if (drive.DriveType == System.IO.DriveType.Fixed)
            {
                // The system-drive check must come first. Off a console the data drive is C:
                // itself, so C: gets "HD" there and "SYS" only on a console.
                if (ProcessUtil.IsOnAConsole && (drive.Name == this.SystemDriveName))
                {
                    return SystemDrivePrefix;
                }
                else if (drive.Name == this.DataDriveName)
                {
                    return HardDrivePrefix;
                }
                else
                {
                    return HardDrivePrefix + number;
                }
            }
            else
            {
                return this.GetDrivePrefix(drive.DriveType) + number;
            }
        }

		/// <summary>
		/// Return the number of drives being manage with the specified drive type.
		/// </summary>
		/// <param name="driveType">DriveType to count drives by.</param>
		/// <returns>Number of drives associated with the specified drive type.</returns>
		private int CountDrives(System.IO.DriveType driveType)
        {
            return this.drives.Values.Count(t => t.AddedDriveType == driveType);
        }

		/// <summary>
		/// Identify drives that can be used: removable and network drives, and the data drive
		/// (on a console) or writable fixed drives (elsewhere), provided they are ready.
		/// </summary>
		/// <param name="drive">Drive to check.</param>
		/// <returns>true if ready for use.</returns>
		private bool IsDriveUsable(System.IO.DriveInfo drive)
        {
            bool removable = drive.DriveType == System.IO.DriveType.Removable;

            bool fixedUsable;
            if (ProcessUtil.IsOnAConsole) {
                // On a console, only the chosen data drive counts among fixed drives. Elsewhere,
                // any fixed drive whose root is not read-only counts.
                fixedUsable = (drive.DriveType == System.IO.DriveType.Fixed && drive.Name == dataDrive.Name);
            } else {
                fixedUsable = (drive.DriveType == System.IO.DriveType.Fixed && (drive.RootDirectory.Attributes & System.IO.FileAttributes.ReadOnly) == 0);
            }

            bool network = (drive.DriveType == System.IO.DriveType.Network);

            // Even a usable type is reported unusable until the drive is ready.
            return (removable || fixedUsable || network) && drive.IsReady;
        }

        private string GetDriveKey(string driveName)
        {
            // Keys are the first two characters, e.g. "E:\\" becomes "E:". A name shorter than two
            // characters throws ArgumentOutOfRangeException.
            return driveName.Substring(0, 2).ToUpperInvariant();
        }
    }
}
