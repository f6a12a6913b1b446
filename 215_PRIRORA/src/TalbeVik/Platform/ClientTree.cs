/*
 * Keeps a dictionary of the machine's drives, keyed by the upper-cased first two characters of the
 * drive name. Each entry gets a label such as SYS, HD, HD2, USB1 or NET1 and an availability flag.
 * NavigateTreeNode must run first to pick the C: drive and the cache drive, because labelling and
 * Mercury availability compare against them. BatchBuildPackage clears every flag and rescans the
 * system drives, adding new entries or refreshing existing ones. UnregisterFunction re-checks the
 * stored entries and returns the available ones, and SelectMenu looks up a label. One lock object
 * guards the dictionary.
 */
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

    internal class ClientTree
    {
        // 定義子名稱.
        private const string DNS = "SYS";
        private const string SCSI = "HD";
        private const string SMART = "DSK";

        // 定義選定 drive 物件.
        private DriveInfo windowsDrive;
        private DriveInfo cacheDrive;

        // 將 Drive 資料存入 field 中作為操作管理.
        private readonly Dictionary<string, DriveStatusInfo> dic = new Dictionary<string, DriveStatusInfo>();
        private readonly object thisLock = new object();

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("CurrentDrives");

        /// <summary>
        /// This is valid only after NavigateTreeNode has set the field; before that, reading it
        /// throws NullReferenceException.
        /// </summary>
        public string RemoveCondition => this.windowsDrive.Name;

        public string DeployBookmark => this.cacheDrive.Name;

        public void NavigateTreeNode()
        {
            DriveInfo[] skdi = DriveInfo.GetDrives();
            // The match is exact and case-sensitive against the root name, so only an entry named
            // exactly C:\ qualifies.
            int hostIdx = Array.FindIndex(skdi, skd => skd.Name == @"C:\");
            if (hostIdx >= 0)
            {
                this.windowsDrive = skdi[hostIdx];

                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Mercury && hostIdx + 1 < skdi.Length)
                {
                    // On Mercury the drive listed right after C: becomes the cache drive; if C: is
                    // last in the array C: serves as the cache drive too.
                    this.cacheDrive = skdi[hostIdx + 1];
                }
                else
                {
                    this.cacheDrive = this.windowsDrive;
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        public void FormatNetwork()
        {
            lock (this.thisLock)
            {
                foreach (KeyValuePair<string, DriveStatusInfo> pair in this.dic)
                {
                    pair.Value.IsAvailable = false;
                }
            }
        }

        public void BatchBuildPackage()
        {
            lock (this.thisLock)
            {
                // FormatNetwork takes the same lock again, which works because C# locks are
                // reentrant for the owning thread.
                this.FormatNetwork();
                foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
                {
                    this.UpdateDrive(driveInfo);
                }
            }
        }

        /// <summary>
        /// ExtractLetter throws ArgumentOutOfRangeException for names shorter than two characters;
        /// any longer name such as "d:\" is looked up as "D:".
        /// </summary>
        public string SelectMenu(string driveName)
        {
            lock (this.thisLock)
            {
                if (this.dic.TryGetValue(this.ExtractLetter(driveName), out DriveStatusInfo driveStatusInfo))
                {
                    return driveStatusInfo.UserName;
                }
            }

            // An unknown drive gets the generic DSK label instead of null.
            return SMART;
        }

        public List<DriveStatusInfo> UnregisterFunction()
        {
            lock (this.thisLock)
            {
                this.dic.Values.ForEach(this.UpdateIsAvailable);
                // The returned list is new, but its elements are the same DriveStatusInfo objects
                // that are stored in the dictionary.
                return this.dic.Values.Where(statusInfo => statusInfo.IsAvailable).ToList();
            }
        }

        /// <summary>
        /// Callers hold the lock. An existing entry keeps its label and original drive type; only
        /// its DriveInfo and availability are refreshed. An exception is logged and swallowed, so
        /// one failing drive doesn't stop the rest of the scan.
        /// </summary>
        private void UpdateDrive(DriveInfo drive)
        {
            try
            {
                if (TraceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0,
                                           "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType,
                                           drive.Name, drive.IsReady);
                }

                string key = this.ExtractLetter(drive.Name);
                if (this.dic.ContainsKey(key))
                {
                    this.dic[key].SystemDriveInfo = drive;
                    this.dic[key].IsAvailable = this.AssessAvailability(drive);

                    TraceSource.TraceEvent(TraceEventType.Information, 0,
                                           "UpdateDrive updated {0} {1} {2}", this.dic[key].SystemDriveInfo.Name,
                                           this.dic[key].UserName, this.dic[key].IsAvailable);
                }
                else
                {
                    // only need to set these things for our new ones
                    DriveStatusInfo status = new DriveStatusInfo(drive);
                    status.UserName = this.AssignSystemName(drive);
                    status.IsAvailable = this.AssessAvailability(drive);
                    // The entry is stored under its two-character key, for example "D:".
                    this.dic[key] = status;

                    TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}",
                                           status.SystemDriveInfo.Name, status.UserName);
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        private string GetDriveTypeStr(DriveType type)
        {
            switch (type)
            {
            case DriveType.Fixed:
                return SCSI;

            case DriveType.Network:
                return @"NET";

            case DriveType.Removable:
                return @"USB";

            case DriveType.CDRom:
                return @"CD";

            default:
                return SMART;
            }
        }

        private string AssignSystemName(DriveInfo driveInfo)
        {
            // The index is the number of stored entries of the same type plus one. For example,
            // the first removable drive gives 0 + 1 and becomes USB1, and the second becomes USB2,
            // so labels follow the order in which drives are first added.
            int index = this.CalculateDriveTypeCount(driveInfo.DriveType) + 1;
            if (driveInfo.DriveType == DriveType.Fixed)
            {
                // For example, on Mercury C: becomes SYS, the cache drive after it becomes HD, and
                // a third fixed drive finds two fixed entries and becomes HD3. On other platforms
                // C: is the cache drive, so C: becomes HD and the next fixed drive becomes HD2.
                if ((ProcessUtil.SoftwarePlatform == SoftwarePlatform.Mercury) && (driveInfo.Name == this.RemoveCondition))
                {
                    return DNS;
                }

                if (driveInfo.Name != this.DeployBookmark)
                {
                    return SCSI + index;
                }

                return SCSI;
            }

            return this.GetDriveTypeStr(driveInfo.DriveType) + index;
        }

        private int CalculateDriveTypeCount(DriveType type)
        {
            MenuItemEditor dsw = new MenuItemEditor();
            dsw.type = type;
            // The predicate object carries the wanted type into Count, which compares it with each
            // entry's AddedDriveType.
            return this.dic.Values.Count(dsw.SetStatusManager);
        }

        /// <summary>
        /// Removable and network drives count as available when they are ready; CD-ROM and other
        /// types never do. Any exception, such as one raised while reading the root attributes of
        /// an inaccessible drive, yields false.
        /// </summary>
        private bool AssessAvailability(DriveInfo drive)
        {
            try
            {
                bool isRemovable = drive.DriveType == DriveType.Removable;
                bool isFixedHd;
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Mercury)
                {
                    // On Mercury only the cache drive qualifies among fixed drives. That excludes
                    // C: unless C: was also chosen as the cache drive.
                    isFixedHd = ((drive.DriveType == DriveType.Fixed) && (drive.Name == this.cacheDrive.Name));
                }
                else
                {
                    // Elsewhere a fixed drive qualifies only when its root directory is not marked
                    // read-only.
                    isFixedHd = ((drive.DriveType == DriveType.Fixed)
                                 && ((drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0));
                }

                bool isRemoteNetDrive = drive.DriveType == DriveType.Network;
                return (isRemovable || isFixedHd || isRemoteNetDrive) && drive.IsReady;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string ExtractLetter(string driveName)
        {
            return driveName.Substring(0, 2).ToUpperInvariant();
        }

        private void UpdateIsAvailable(DriveStatusInfo statusInfo)
        {
            statusInfo.IsAvailable = this.AssessAvailability(statusInfo.SystemDriveInfo);
        }

        #region Nested type: MenuItemEditor

        /// <summary>
        /// Holds the drive type for the counting predicate used by CalculateDriveTypeCount.
        /// </summary>
        private sealed class MenuItemEditor
        {
            public DriveType type;

            #region Methods

            public bool SetStatusManager(DriveStatusInfo inf)
            {
                return inf.AddedDriveType == this.type;
            }

            #endregion
        }

        #endregion
    }
}
