/*
 * Holds one drive's DriveInfo together with a display label, an availability flag and the drive
 * type taken at construction. The type has a private setter and only the constructors write it, so
 * it stays the same even when SystemDriveInfo is later replaced. UserName stays null until a
 * caller assigns it.
 */
namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    using System.IO;

    /// <summary>
    /// 取得選定磁碟的狀態資訊.
    /// </summary>
    public class DriveStatusInfo
    {
        #region Constructors and Destructors

        /// <summary>
        /// 選入的磁碟資訊
        /// </summary>
        public DriveStatusInfo(DriveInfo d)
        {
            SystemDriveInfo = d;
            // Starts available whenever the drive reports ready; CurrentDrives overrides this with
            // its own stricter check.
            IsAvailable = d.IsReady;
            AddedDriveType = d.DriveType;
        }

        /// <summary>
        /// Copies all four values; the new object refers to the same DriveInfo instance as the
        /// source, because DriveInfo is a class.
        /// </summary>
        public DriveStatusInfo(DriveStatusInfo other)
        {
            SystemDriveInfo = other.SystemDriveInfo;
            UserName = other.UserName;
            IsAvailable = other.IsAvailable;
            AddedDriveType = other.AddedDriveType;
        }

        #endregion

        #region Properties

        private DriveInfo driveInfo;

        public DriveInfo SystemDriveInfo
        {
            get
            {
                return this.driveInfo;
            }
            set
            {
                this.driveInfo = value;
            }
        }

        private bool available;

        public bool IsAvailable
        {
            get
            {
                return this.available;
            }
            set
            {
                this.available = value;
            }
        }

        private string userName;

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        private DriveType type;

        /// <summary>
        /// ClientTree counts stored entries by this value when it numbers drive labels, so a
        /// label's number depends on the type each drive had when it was first added.
        /// </summary>
        public DriveType AddedDriveType
        {
            get
            {
                return this.type;
            }
            private set
            {
                this.type = value;
            }
        }

        #endregion
    }
}
