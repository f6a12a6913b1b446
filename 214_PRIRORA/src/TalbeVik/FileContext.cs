namespace PRIRORA.TalbeVik {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Предоставляет методы для отслеживания состояний хранилищ
    /// </summary>
    internal class FileContext {
        /// <summary>
        /// Имя системного диска Windows
        /// </summary>
        private const string SystemDriveName = "SYS";

        /// <summary>
        /// Имя локального диска
        /// </summary>
        private const string HardDriveName = "HD";

        /// <summary>
        /// Имя неизвестного хранилища
        /// </summary>
        private const string UnknownDriveName = "DSK";

        /// <summary>
        /// Системный диск
        /// </summary>
        private DriveInfo systemDrive;

        /// <summary>
        /// Основной рабочий диск
        /// </summary>
        private DriveInfo primaryDrive;

        /// <summary>
        /// Список информации о состоянии диска
        /// </summary>
        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();

        /// <summary>
        /// Объект для блокировки
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Инициализирует новый экземпляр
        /// </summary>
        public FileContext() {
        }

        /// <summary>
        /// Объект вывода отладочной информации
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CurrentDrives");

        /// <summary>
        /// Получает буквенное обозначение системного диска
        /// </summary>
        public string DisposeTemplate {
            // Throws NullReferenceException until AddDisk has run.
            get { return systemDrive.Name; }
        }

        /// <summary>
        /// Получает буквенное обозначение основного рабочего диска
        /// </summary>
        public string RegisterToolbox {
            // Throws NullReferenceException until AddDisk has run.
            get { return primaryDrive.Name; }
        }

        /// <summary>
        /// Определяет системный и основной рабочий диски
        /// </summary>
        public void AddDisk() {
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            // Matches only the exact root string "C:\\". If it is missing, AddDisk throws below.
            int index = Array.FindIndex(allDrives, d => d.Name == "C:\\");
            if (index >= 0) {
                systemDrive = allDrives[index];
                // When this flag is set, the primary drive is the one listed right after C:. If C:
                // is last in the list, C: itself is used.
                if (ProcessUtil.CloseNetwork && index + 1 < allDrives.Length)
                    primaryDrive = allDrives[index + 1];
                else
                    primaryDrive = systemDrive;
            } else {
                trace.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        /// <summary>
        /// Помечает все известные диски как недоступные
        /// </summary>
        public void BuildGroup() {
            // Entries are never removed, only marked unavailable, so a drive keeps its user name
            // when it comes back.
            lock (syncRoot) {
                foreach (KeyValuePair<string, DriveStatusInfo> pair in drives)
                    pair.Value.IsAvailable = false;
            }
        }

        /// <summary>
        /// Проверяет информацию о текущих дисках и обновляет информацию о состоянии
        /// </summary>
        public void CopyMemory() {
            // Drives that GetDrives no longer reports stay marked unavailable. Both steps run under
            // one lock, so a reader never sees every drive unavailable in between.
            lock (syncRoot) {
                BuildGroup();
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                    UpdateDrive(drive);
            }
        }

        /// <summary>
        /// Получает пользовательское имя хранилища
        /// </summary>
        /// <param name="driveName">Имя хранилища</param>
        /// <returns>Пользовательское имя хранилища или имя неизвестного хранилища</returns>
        public string UnregisterActivator(string driveName) {
            lock (syncRoot) {
                DriveStatusInfo t;
                // The name is cut to its first two characters, so "E:\\" and "E:" find the same
                // entry. A name shorter than two characters throws ArgumentOutOfRangeException.
                if (drives.TryGetValue(GetDriveKey(driveName), out t))
                    return t.UserName;
            }

            return UnknownDriveName;
        }

        /// <summary>
        /// Получает доступные хранилища
        /// </summary>
        /// <returns>Доступные хранилища</returns>
        public List<DriveStatusInfo> ReduceDialog() {
            // Returns a snapshot list, so callers can iterate it outside the lock.
            lock (syncRoot)
                return drives.Values.Where(p => p.IsAvailable).ToList();
        }

        /// <summary>
        /// Обновляет информацию о хранилище
        /// </summary>
        /// <param name="drive">Информация о хранилище</param>
        private void UpdateDrive(DriveInfo drive) {
            // Any failure, such as a drive that errors on access, is logged and skipped, so one
            // bad drive does not stop the scan of the others.
            try {
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType, drive.Name, drive.IsReady);

                string d = GetDriveKey(drive.Name);
                // A known drive keeps the user name it was first given. Only its DriveInfo and
                // availability are refreshed.
                if (drives.ContainsKey(d)) {
                    drives[d].SystemDriveInfo = drive;
                    drives[d].IsAvailable = IsDriveAvailable(drive);
                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", drives[d].SystemDriveInfo.Name, drives[d].UserName, drives[d].IsAvailable);
                } else {
                    // The user name is computed before this entry is added, so the count inside it
                    // excludes the new drive.
                    var updatedDrive = new DriveStatusInfo(drive) {
                        UserName = CreateUserName(drive),
                        IsAvailable = IsDriveAvailable(drive)
                    };

                    drives[d] = updatedDrive;
                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", updatedDrive.SystemDriveInfo.Name, updatedDrive.UserName);
                }
            } catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        /// <summary>
        /// Получает буквенное обозначение по типу хранилища
        /// </summary>
        /// <param name="driveType">Тип хранилища</param>
        /// <returns>Буквенное обозначение по типу хранилища</returns>
        private string GetDriveTypePrefix(DriveType driveType) {
            switch (driveType) {
                case DriveType.Fixed:
                    return HardDriveName;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return UnknownDriveName;
            }
        }

        /// <summary>
        /// Создает пользовательское имя хранилища
        /// </summary>
        /// <param name="drive">Информация о хранилище</param>
        /// <returns>Пользовательское имя хранилища</returns>
        private string CreateUserName(DriveInfo drive) {
            // The number is one plus the drives of this type already recorded, in discovery order.
            // For example, a third removable drive becomes USB3. Because entries are never
            // removed, numbers are never reused.
            int d = CountDrives(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed) {
                // The system drive is named SYS only when the flag is set. Otherwise C: is also
                // the primary drive and gets the plain HD name.
                if (ProcessUtil.CloseNetwork && drive.Name == DisposeTemplate)
                    return SystemDriveName;
                else if (drive.Name == RegisterToolbox)
                    return HardDriveName;
                else
                    return HardDriveName + d;
            } else
                return GetDriveTypePrefix(drive.DriveType) + d;
        }

        /// <summary>
        /// Подсчитывает количество хранилищ заданного типа
        /// </summary>
        /// <param name="driveType">Тип хранилища</param>
        /// <returns>Количество хранилищ заданного типа</returns>
        private int CountDrives(DriveType driveType) {
            return drives.Values.Count(p => p.AddedDriveType == driveType);
        }

        /// <summary>
        /// Проверяет доступность хранилища
        /// </summary>
        /// <param name="drive">Информация о хранилище</param>
        /// <returns>Если хранилище доступно - true, иначе - false</returns>
        private bool IsDriveAvailable(DriveInfo drive) {
            // Only removable, primary fixed and network drives can count as available. CD and
            // unknown types are never available.
            bool isUsb = drive.DriveType == DriveType.Removable;
            bool isPrimaryHdd;
            if (ProcessUtil.CloseNetwork)
                isPrimaryHdd = drive.DriveType == DriveType.Fixed && drive.Name == primaryDrive.Name;
            else
                isPrimaryHdd = drive.DriveType == DriveType.Fixed && (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
            bool isNetwork = drive.DriveType == DriveType.Network;
            return (isUsb || isPrimaryHdd || isNetwork) && drive.IsReady;
        }

        /// <summary>
        /// Сокращает имя хранилища до имени диска
        /// </summary>
        /// <param name="driveName">Имя хранилища</param>
        /// <returns>Имя диска</returns>
        private string GetDriveKey(string driveName) {
            // Expects names of the form "X:\\" and keeps the letter and colon as the key.
            return driveName.Substring(0, 2).ToUpperInvariant();
        }
    }
}
