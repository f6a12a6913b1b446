using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.UtilsLib {
    public static class FileLockUtil {
        private const int ErrorSharingViolation = 0x20;

        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError=true)]
        private static extern SafeFileHandle CreateFile(string fileName, System.Security.AccessControl.FileSystemRights access, FileShare share, IntPtr securityAttributes, FileMode creationDisposition, FileOptions flagsAndAttributes, IntPtr templateFile);
        public static bool IsFileLocked(string filePath) {
            bool locked = false;
            // The handle is opened with Modify rights and shares only writing. It is disposed
            // straight away, because the open serves only as a probe.
            using (SafeFileHandle handle = CreateFile(filePath, System.Security.AccessControl.FileSystemRights.Modify, FileShare.Write, IntPtr.Zero, FileMode.Open, FileOptions.None, IntPtr.Zero)) {
                // A file only counts as locked when the open fails with a sharing violation. A
                // missing file or denied access returns false, so callers treat it as unlocked.
                if (handle.IsInvalid && Marshal.GetLastWin32Error() == ErrorSharingViolation) {
                    locked = true;
                }
            }

            return locked;
        }

        public static bool WaitForUnlock(string filePath, int timeout) {
            // TickCount is in milliseconds and can wrap. If timeout pushes endTime past
            // int.MaxValue, the sum overflows to a negative value and the loop checks only once.
            int endTime = Environment.TickCount + timeout;
            bool locked;
            // Locked is checked before the deadline, so the result reflects the last check even
            // once time runs out. A timeout of zero or less performs exactly one check.
            while ((locked = IsFileLocked(filePath)) && Environment.TickCount < endTime) {
                System.Threading.Thread.Sleep(100);
            }

            // This returns true when the file was found unlocked, and false when it was still
            // locked at the deadline.
            return !locked;
        }

        public static async Task<bool> WaitForUnlockAsync(string filePath, int timeout) {
            int endTime = Environment.TickCount + timeout;
            bool locked;
            // This is the same polling as WaitForUnlock, but it awaits a delay instead of blocking
            // the thread. Each check still runs the synchronous native open.
            while ((locked = IsFileLocked(filePath)) && Environment.TickCount < endTime) {
                await Task.Delay(100);
            }

            return !locked;
        }
    }

    /// <summary>
    /// Defines the location of the development settings file and reads and writes it.
    /// </summary>
    internal static class ProcessUtilSettingsFile {
        /// <summary>
        /// The resource name that is used in the filenames.
        /// </summary>
        private const string ResourceName = "ProcessUtil";

        /// <summary>
        /// The path to the standard configuration file.
        /// </summary>
        private static readonly string settingsFilePath;

        /// <summary>
        /// Static constructor that sets standard path members.
        /// </summary>
        static ProcessUtilSettingsFile() {
            settingsFilePath = Path.Combine(ImageQueue.RebuildConfig, ResourceName + ".cfg");
        }

        /// <summary>
        /// Gets the path to the standard configuration file.
        /// </summary>
        public static string SettingsFilePath { get { return settingsFilePath; } }

        /// <summary>
        /// Reads the settings from the standard configuration file.
        /// </summary>
        /// <returns>The settings read from the file, or null if the file does not exist or cannot be read</returns>
        public static MemoryEditor Load() {
            try {
                if (File.Exists(settingsFilePath)) {
                    // A file that exists but cannot be read is logged and gives null, the same
                    // result as when the file is missing. Callers cannot tell the two apart.
                    return PRIRORA.UtilsLib.FileSerializableObject<MemoryEditor>.BuildAddin(settingsFilePath);
                }
            }
            catch (Exception x) {
                Console.WriteLine("Error: failed reading " + ResourceName + " development settings from file:\n{0}", x);
            }

            return null;
        }

        /// <summary>
        /// Writes the settings to the standard configuration file.
        /// </summary>
        /// <param name="settings">The configuration to write</param>
        /// <returns>True if operation succeeded, false otherwise</returns>
        public static bool Save(MemoryEditor settings) {
            return Write(settings, settingsFilePath);
        }

        /// <summary>
        /// Writes the settings to a backup file location.
        /// </summary>
        /// <param name="settings">The configuration to write</param>
        /// <param name="filePath">The file path to write the settings to</param>
        /// <returns>True if operation succeeded, false otherwise</returns>
        public static bool SaveBackup(MemoryEditor settings, string filePath) {
            // Both paths are made absolute before comparing, so relative or differently written
            // paths to the standard file are rejected. The comparison ignores letter case
            // except on Unix.
            if (string.Equals(Path.GetFullPath(filePath), Path.GetFullPath(settingsFilePath), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase)) {
                throw new ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");
            }

            return Write(settings, filePath);
        }

        /// <summary>
        /// Writes the settings to the designated file location.
        /// </summary>
        /// <param name="settings">The configuration to write</param>
        /// <param name="filePath">The file path to write the settings to</param>
        /// <returns>True if operation succeeded, false otherwise</returns>
        private static bool Write(MemoryEditor settings, string filePath) {
            try {
                // Any exception while writing is turned into a false return after being logged to
                // the console.
                PRIRORA.UtilsLib.FileSerializableObject<MemoryEditor>.JoinSelection(settings, filePath);
                return true;
            }
            catch (Exception x) {
                Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", filePath, x);
            }

            return false;
        }
    }

    /// <summary>
    /// Provides a hexadecimal viewer implementation.
    /// </summary>
    public class HexFormatter {
        /// <summary>
        /// Initializes a new instance of the <see cref="HexFormatter"/> class.
        /// </summary>
        public HexFormatter() {
        }

        /// <summary>
        /// Displays memory contents as hexadecimal.
        /// </summary>
        /// <param name="bytes">The <see cref="Array"/> of bytes to convert to hexadecimal.</param>
        /// <param name="bytesPerLine">The number of bytes per line (default: 16)</param>
        /// <param name="count">The number of bytes to convert.</param>
        /// <returns>A <see cref="string"/> containing the converted <see cref="Array"/>.</returns>
        public static string Dump(byte[] bytes, int bytesPerLine = 16, int? count = null) {
            if (bytes == null) {
                return "<null>";
            }

            int length = bytes.Length;
            if (count != null) {
                // A count larger than the array is clamped to the array length. A count of zero or
                // less produces no rows and an empty string.
                length = count.Value;
                if (length > bytes.Length) {
                    length = bytes.Length;
                }
            }

            char[] hexChars = "0123456789ABCDEF".ToCharArray();
            const int firstHexColumn = 11;
            // Each byte takes three columns ("XX "), and an extra space separates every group of 8
            // bytes. With 16 bytes per line this gives 11 + 48 + 1 + 2 = 62, the column where the
            // character view starts.
            int firstCharColumn = firstHexColumn + bytesPerLine * 3 + (bytesPerLine - 1) / 8 + 2;
            int lineLength = firstCharColumn + bytesPerLine + Environment.NewLine.Length;
            // The line buffer is reused for every row, so the offset, hex and character cells must
            // all be overwritten on each pass. Its length is lineLength: spaces up to the newline, then
            // the newline.
            char[] line = (new string(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();

            // The capacity is the number of rows rounded up, times the row length. For example, 40
            // bytes at 16 per line gives 3 rows.
            System.Text.StringBuilder result = new System.Text.StringBuilder((length + bytesPerLine - 1) / bytesPerLine * lineLength);

            for (int i = 0; i < length; i += bytesPerLine) {
                // The offset is written as eight hex digits, most significant nibble first. An
                // offset of 0x120 appears as 00000120.
                line[0] = hexChars[(i >> 28) & 0xf];
                line[1] = hexChars[(i >> 24) & 0xf];
                line[2] = hexChars[(i >> 20) & 0xf];
                line[3] = hexChars[(i >> 16) & 0xf];
                line[4] = hexChars[(i >> 12) & 0xf];
                line[5] = hexChars[(i >> 8) & 0xf];
                line[6] = hexChars[(i >> 4) & 0xf];
                line[7] = hexChars[(i >> 0) & 0xf];

                int hexColumn = firstHexColumn, charColumn = firstCharColumn;
                for (int j = 0; j < bytesPerLine; ++j) {
                    // This adds the extra gap column after every 8 bytes and stays in step with
                    // the (bytesPerLine - 1) / 8 term used for firstCharColumn.
                    if (j > 0 && (j & 7) == 0) {
                        ++hexColumn;
                    }

                    // Cells past the end of the data on the last row are blanked. Otherwise the
                    // shared buffer would still show bytes from the row before.
                    if (i + j >= length) {
                        line[hexColumn] = ' ';
                        line[hexColumn + 1] = ' ';
                        line[charColumn] = ' ';
                    }
                    else {
                        byte value = bytes[i + j];
                        line[hexColumn] = hexChars[value >> 4];
                        line[hexColumn + 1] = hexChars[value & 0xf];
                        // Control bytes below 32 are shown as a middle dot. All other bytes are
                        // cast straight to a char, so values of 128 and above appear as Latin-1
                        // code points.
                        line[charColumn] = value < 32 ? '·' : (char)value;
                    }

                    hexColumn += 3;
                    ++charColumn;
                }

                result.Append(line);
            }

            return result.ToString();
        }

        /// <summary>
        /// Displays memory contents as hexadecimal.
        /// </summary>
        /// <param name="values">The <see cref="Array"/> of values to convert to hexadecimal.</param>
        /// <param name="bytesPerLine">The number of bytes per line (default: 16)</param>
        /// <param name="count">The number of bytes to convert.</param>
        /// <returns>A <see cref="string"/> containing the converted <see cref="Array"/>.</returns>
        public static string Dump(uint[] values, int bytesPerLine = 16, int? count = null) {
            // Each uint becomes four bytes in machine byte order. Here, count limits bytes, not
            // uints.
            byte[] bytes = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return Dump(bytes, bytesPerLine, count);
        }

        /// <summary>
        /// Determines if a stream of values is free of data.
        /// </summary>
        /// <param name="values">The <see cref="Array"/> to check for data.</param>
        /// <returns><c>true</c> if the <see cref="Array"/> contains no data, otherwise <c>false</c>.</returns>
        public static bool IsEmpty(uint[] values) {
            foreach (uint value in values) {
                if (value != 0) {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Base implementation of <see cref="RegistryOptions{T}"/> that does not support the access methods.
    /// </summary>
    internal abstract class UnsupportedRegistryOptions<T> : RegistryOptions<T> where T : class {
        protected UnsupportedRegistryOptions() {
        }

        bool RegistryOptions<T>.UnregisterMemory(Action<T> action) {
            throw new NotSupportedException();
        }

        TResult RegistryOptions<T>.UnregisterMemory<TResult>(Func<T, TResult> func) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Base class of maps that translate between objects and keys in the range 0 to <see cref="int.MaxValue" />.
    /// </summary>
    public abstract class ObjectKeyMapBase {
        /// <summary>
        /// Common key constant to indicate null or invalid keys.
        /// </summary>
        public const int InvalidKey = -1;

        /// <summary>
        /// Gets an <see cref="Array"/> of the keys currently in use.
        /// </summary>
        public abstract int[] Keys
        {
            get;
        }

        protected ObjectKeyMapBase() {
        }
    }

    /// <summary>
    /// Translates between objects of type <typeparamref name="T"/> and keys
    /// in the range 0 to <see cref="int.MaxValue" />, using a map and a reverse-map.
    /// </summary>
    public class ObjectKeyMap<T> : ObjectKeyMapBase, System.Collections.Generic.IEnumerable<T> where T : class {
        private readonly object syncRoot = new object();
        private readonly System.Collections.Generic.Dictionary<T, int> keysByItem = new System.Collections.Generic.Dictionary<T, int>();
        private readonly System.Collections.Generic.Dictionary<int, T> itemsByKey = new System.Collections.Generic.Dictionary<int, T>();
        private int nextKey = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectKeyMap{T}"/> class.
        /// </summary>
        public ObjectKeyMap() {
        }

        /// <summary>
        /// Assigns a new key to an object that is not yet bound.
        /// </summary>
        /// <param name="item">The object to assign a key for</param>
        /// <param name="key">The key assigned to the object, or <see cref="ObjectKeyMapBase.InvalidKey"/></param>
        /// <returns>True if the object was assigned a new key, false if it was already bound or no key is available</returns>
        public bool TryAdd(T item, out int key) {
            // Every public member takes syncRoot so that the two dictionaries are always updated
            // together.
            lock (syncRoot) {
                // An object that already has a key is refused rather than given a second key, so
                // each object maps to exactly one key.
                if (keysByItem.ContainsKey(item)) {
                    key = ObjectKeyMapBase.InvalidKey;
                    return false;
                }

                key = NextKey();
                if (key == ObjectKeyMapBase.InvalidKey) {
                    return false;
                }

                // Both directions are written only after a valid key has been found, so a failed
                // TryAdd leaves both maps unchanged.
                itemsByKey[key] = item;
                keysByItem[item] = key;

                return true;
            }
        }

        /// <summary>
        /// Frees the key bound to an object.
        /// </summary>
        /// <param name="item">The object to remove</param>
        /// <returns>False if the object is not bound, otherwise true</returns>
        public bool Remove(T item) {
            lock (syncRoot) {
                int key;
                if (!keysByItem.TryGetValue(item, out key)) {
                    return false;
                }

                // The forward entry is removed first. If the reverse entry is missing, the maps no
                // longer mirror each other, which is reported through EnableToolbar with the
                // message given. The method still returns true.
                keysByItem.Remove(item);
                if (!itemsByKey.Remove(key)) {
                    PriroraAssert.Assert(false, "Map and reverse-map are corrupt.");
                }

                return true;
            }
        }

        /// <summary>
        /// Gets an <see cref="Array"/> of the keys currently in use.
        /// </summary>
        public override int[] Keys {
            get {
                lock (syncRoot) {
                    // This returns a copy taken under the lock, so later changes to the map do not
                    // affect it.
                    return keysByItem.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the key assigned to an object without changing the map.
        /// </summary>
        /// <param name="item">The object to look up</param>
        /// <param name="key">The key of the object</param>
        /// <returns>True if the object is bound, otherwise false</returns>
        public bool TryGetKey(T item, out int key) {
            lock (syncRoot) {
                return keysByItem.TryGetValue(item, out key);
            }
        }

        /// <summary>
        /// Gets the object bound to a key.
        /// </summary>
        /// <param name="key">The key to query</param>
        /// <param name="item">The object bound to the key</param>
        /// <returns>True if the key is bound, otherwise false</returns>
        public bool TryGetItem(int key, out T item) {
            lock (syncRoot) {
                return itemsByKey.TryGetValue(key, out item);
            }
        }

        private int NextKey() {
            // Once every key from 0 to int.MaxValue - 1 is in use, no free key remains and
            // InvalidKey is returned. Without this check, the search below would never end.
            if (itemsByKey.Count == int.MaxValue) {
                return ObjectKeyMapBase.InvalidKey;
            }

            // The search starts from the last key handed out and wraps from int.MaxValue back to
            // 0. Keys freed earlier are reused only once the counter comes around to them.
            while (itemsByKey.ContainsKey(nextKey)) {
                if (nextKey == int.MaxValue) {
                    nextKey = 0;
                }
                else {
                    // nextKey is not advanced after a successful add. The next call moves past it
                    // only because it is now present in itemsByKey.
                    nextKey++;
                }
            }

            return nextKey;
        }

        /// <summary>
        /// Gets an enumerator that yields the objects currently bound in the map.
        /// </summary>
        /// <returns>The enumerator that can be used to iterate through the objects.</returns>
        public IEnumerator<T> GetEnumerator() {
            T[] items;
            lock (syncRoot) {
                // The enumerator works on a snapshot taken under the lock, so the caller may add
                // or remove items while enumerating without causing an exception.
                items = keysByItem.Keys.ToArray();
            }

            return ((IEnumerable<T>) items).GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator that yields the objects currently bound in the map.
        /// </summary>
        /// <returns>The enumerator that can be used to iterate through the objects.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Tracks the application shutdown state and relays power and session events.
    /// </summary>
    public static class ApplicationLifetime {
        /// <summary>
        /// The shutdown tasks.
        /// </summary>
        private static TreeNodeSet lastColor;

        /// <summary>
        /// Indicates if the operating system session is ending.
        /// </summary>
        private static bool sessionEnding = false;

        /// <summary>
        /// Indicates if the application is initialising.
        /// </summary>
        private static bool initialising = false;

        /// <summary>
        /// Indicates if the shutdown has begun.
        /// </summary>
        private static bool hasBegunShuttingDown = false;

        /// <summary>
        /// Indicates if the application is shutting down.
        /// </summary>
        private static bool shuttingDown = false;

        /// <summary>
        /// Initializes static members of the <see cref="ApplicationLifetime"/> class.
        /// </summary>
        static ApplicationLifetime() {
            // Any exception while creating the shutdown tasks or subscribing to SystemEvents is
            // swallowed. In that case the events are never raised, and
            // OnBeginShutDownProgressCombiner may be null.
            try {
                OnBeginShutDownProgressCombiner = new TreeNodeSet();

                Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerModeChanged;
                Microsoft.Win32.SystemEvents.SessionSwitch += OnSessionSwitch;
                Microsoft.Win32.SystemEvents.SessionEnding += OnSessionEnding;
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Event signalling that the system is suspending.
        /// </summary>
        public static event EventHandler Suspending;

        /// <summary>
        /// Event signalling that the system is resuming.
        /// </summary>
        public static event EventHandler Resuming;

        /// <summary>
        /// Event signalling that the session has been locked.
        /// </summary>
        public static event EventHandler SessionLocked;

        /// <summary>
        /// Event signalling that the session has been unlocked.
        /// </summary>
        public static event EventHandler SessionUnlocked;

        /// <summary>
        /// Event signalling that initialisation has ended.
        /// </summary>
        public static event EventHandler InitialisationEnded;

        /// <summary>
        /// Event signalling that shutdown has begun.
        /// </summary>
        public static event EventHandler ShutdownBegun;

        /// <summary>
        /// Event signalling that the application is shutting down.
        /// </summary>
        public static event EventHandler ShuttingDown;

        /// <summary>
        /// Gets the tasks run when shutdown begins.
        /// </summary>
        public static TreeNodeSet OnBeginShutDownProgressCombiner { get { return lastColor; } private set { lastColor = value; } }

        /// <summary>
        /// Relays power mode changes.
        /// </summary>
        /// <param name="sender">Object triggering the signal.</param>
        /// <param name="e">Signal event arguments.</param>
        private static void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e) {
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Resume:
                    Resuming?.Invoke(null, new EventArgs());
                    break;

                case Microsoft.Win32.PowerModes.Suspend:
                    Suspending?.Invoke(null, new EventArgs());
                    break;
            }
        }

        private static void OnSessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e) {
            switch (e.Reason)
            {
                case Microsoft.Win32.SessionSwitchReason.SessionLock:
                    SessionLocked?.Invoke(null, new EventArgs());
                    break;

                case Microsoft.Win32.SessionSwitchReason.SessionUnlock:
                    SessionUnlocked?.Invoke(null, new EventArgs());
                    break;
            }
        }

        private static void OnSessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e) {
            sessionEnding = true;
            // The handler unsubscribes itself so that shutdown is raised only once per session
            // end, even if the event fires again.
            Microsoft.Win32.SystemEvents.SessionEnding -= OnSessionEnding;
            Shutdown(DiskInfo.generatorCollection);
        }

        /// <summary>
        /// Gets a value indicating whether the operating system is shutting down.
        /// </summary>
        /// <returns>True if the session is ending or the system reports that it is shutting down.</returns>
        public static bool IsSystemShuttingDown {
            get
            {
                Boolean value = ApplicationLifetime.NativeMethods.GetSystemMetrics(ApplicationLifetime.NativeMethods.SM_SHUTTINGDOWN) != 0;
                // A non-boolean-short-circuit OR is used here, so GetSystemMetrics is always
                // called, even when sessionEnding is already true.
                return sessionEnding | value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application is initialising.
        /// </summary>
        public static bool ApplicationIsInitialising { get { return initialising; } private set { initialising = value; } }

        /// <summary>
        /// Marks the application as initialising.
        /// </summary>
        public static void BeginInitialising() {
            ApplicationIsInitialising = true;
        }

        /// <summary>
        /// Ends initialisation.
        /// </summary>
        public static void EndInitialising() {
            ApplicationIsInitialising = false;
            InitialisationEnded?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Begins the application shutdown.
        /// </summary>
        public static void BeginShutdown() {
            // The flag is set before the handlers and tasks run, so code they call already sees
            // that shutdown has begun.
            ApplicationHasBegunShuttingDown = true;
            ShutdownBegun?.Invoke(null, new EventArgs());

            OnBeginShutDownProgressCombiner.PublishDialog();
        }

        /// <summary>
        /// Gets a value indicating whether shutdown has begun.
        /// </summary>
        public static bool ApplicationHasBegunShuttingDown { get { return hasBegunShuttingDown; } private set { hasBegunShuttingDown = value; } }

        /// <summary>
        /// Gets a value indicating whether the application is shutting down.
        /// </summary>
        public static bool ApplicationIsShuttingDown { get { return shuttingDown; } private set { shuttingDown = value; } }

        /// <summary>
        /// Invoked when the application is shutting down.
        /// </summary>
        /// <param name="source">The source initiating the shutdown.</param>
        public static void Shutdown(DiskInfo source) {
            // This does not check for an earlier call, so each call raises ShuttingDown again.
            ApplicationIsShuttingDown = true;
            ShuttingDown?.Invoke(null, new ShutdownEventArgs(source));
        }

        /// <summary>
        /// Provides the shutdown source.
        /// </summary>
        public class ShutdownEventArgs : EventArgs {
            /// <summary>
            /// The source initiating the shutdown.
            /// </summary>
            private readonly DiskInfo source;

            public ShutdownEventArgs(DiskInfo source) {
                this.source = source;
            }

            /// <summary>
            /// Gets the source initiating the application shutdown.
            /// </summary>
            public DiskInfo ShutDownSource
            {
                get { return source; }
            }
        }

        /// <summary>
        /// Native methods from user32.dll used by <see cref="IsSystemShuttingDown"/>.
        /// </summary>
        private static class NativeMethods {
            /// <summary>
            /// System metric that is nonzero while the current session is shutting down.
            /// </summary>
            internal const int SM_SHUTTINGDOWN = 0x2000;

            /// <summary>
            /// Retrieves the specified system metric or system configuration setting.
            /// </summary>
            /// <param name="index">The system metric or configuration setting to be retrieved.</param>
            /// <returns><para>If successful, the value of the metric or configuration setting.</para>
            /// <para>Zero if failed.</para>
            /// </returns>
            [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
            internal static extern int GetSystemMetrics(int index);
        }
    }

    public static class ListExtensions {
        /// <summary>
        /// Randomizes the order of elements in a list.
        /// </summary>
        /// <param name="list">The <see cref="System.Collections.IList"/> to shuffle randomly.</param>
        /// <typeparam name="T">The type of elements stored in the list</typeparam>
        public static void Shuffle<T>(this System.Collections.Generic.IList<T> list) {
            int n = list.Count;
            // This is a Fisher-Yates shuffle. Each position from the end down swaps with a random
            // index in 0 to n inclusive, so every ordering is equally likely.
            while (n > 1) {
                n--;
                // Each thread uses its own Random, since System.Random is not safe to share across
                // threads.
                int k = ThreadSafeRandom.Instance.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Provides an auto-instantiated thread-specific <see cref="Random"/> instance.
        /// </summary>
        public static class ThreadSafeRandom {
            [System.ThreadStatic]
            private static System.Random random;

            public static System.Random Instance
            {
                get
                {
                    // The seed mixes time and thread id so that threads started in the same tick
                    // get different sequences. For example, TickCount 1000 on thread 5 gives
                    // 31005.
                    return random ?? (random = new System.Random(System.Environment.TickCount * 31 + System.Threading.Thread.CurrentThread.ManagedThreadId));
                }
            }
        }

        /// <summary>
        /// Scans the <paramref name="list"/> and removes all matching elements.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <paramref name="list"/></typeparam>
        /// <typeparam name="TArg">The type of the input element to pass to the <paramref name="predicate"/></typeparam>
        /// <param name="list">The list to remove from</param>
        /// <param name="arg">The input element to pass to the <paramref name="predicate"/> delegate</param>
        /// <param name="predicate">The predicate from where the return value determines if the element should be removed</param>
        /// <returns>The number of elements removed</returns>
        public static int RemoveWhere<T, TArg>(this System.Collections.Generic.IList<T> list, TArg arg, Func<T, TArg, bool> predicate) {
            if (list == null) {
                return 0;
            }

            // Matches are collected before any removal, so the list is not changed while it is
            // being enumerated. Remove deletes the first equal element, so duplicates are removed
            // once for each match.
            T[] matches = Enumerable.ToArray(Enumerable.Where(list, e => predicate(e, arg)));
            int removed = 0;
            foreach (var match in matches) {
                list.Remove(match);
                ++removed;
            }

            return removed;
        }

        /// <summary>
        /// Scans the <paramref name="list"/> and removes all elements for which <paramref name="predicate"/> returns true, then
        /// does the same in each list that <paramref name="children"/> returns for the remaining elements.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <paramref name="list"/></typeparam>
        /// <typeparam name="TArg">The type of the input element to pass to the <paramref name="predicate"/></typeparam>
        /// <param name="list">The list to remove from</param>
        /// <param name="arg">The input element to pass to the <paramref name="predicate"/> delegate</param>
        /// <param name="predicate">The predicate from where the return value determines if the element should be removed</param>
        /// <param name="children">The transform from which to find additional elements</param>
        /// <returns>The number of elements removed, including those removed as a result of <paramref name="children"/></returns>
        public static int RemoveWhereRecursive<T, TArg>(this System.Collections.Generic.IList<T> list, TArg arg, Func<T, TArg, bool> predicate, Func<T, System.Collections.Generic.IList<T>> children) {
            int removed = 0;
            if (list != null) {
                removed += RemoveWhere(list, arg, predicate);
                // Children are taken only from the elements left after removal. children must not
                // return null lists that are then enumerated, although a null list is handled as
                // zero removals.
                removed += Enumerable.Select(list, children).Sum(childList => RemoveWhereRecursive(childList, arg, predicate, children));
            }

            return removed;
        }
    }

    public static class DictionaryExtensions {
        /// <summary>
        /// Gets the value for a given key. Returns the default value if the key was not found.
        /// </summary>
        /// <param name="dictionary">Instance of <see cref="System.Collections.Generic.IDictionary{TKey,TValue}"/></param>
        /// <param name="key">Key name</param>
        /// <param name="defaultValue">Default value</param>
        /// <typeparam name="TKey">Key type</typeparam>
        /// <typeparam name="TValue">Value type</typeparam>
        /// <returns>Value of type <typeparamref name="TValue"/> if key exists, otherwise <paramref name="defaultValue"/></returns>
        public static TValue GetValueOrDefault<TKey, TValue>(this System.Collections.Generic.IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue) {
            TValue value;
            // The default is returned only when the key is absent. A key stored with a null or
            // default value returns that stored value.
            if (!dictionary.TryGetValue(key, out value)) {
                value = defaultValue;
            }

            return value;
        }
    }

    public class AutoInstantiated {
        /// <summary>
        /// Invokes the standard constructor of every type in the calling assembly that is assignable to <see cref="AutoInstantiated"/>.
        /// </summary>
        /// <exception cref="Exception">This is thrown if one or more of the types in the calling assembly cannot be loaded.</exception>
        public static void InstantiateAll() {
            try {
                // GetCallingAssembly depends on who calls this method, so inlining could change
                // which assembly is scanned.
                foreach (System.Type type in System.Reflection.Assembly.GetCallingAssembly().GetTypes()) {
                    if (typeof(AutoInstantiated).IsAssignableFrom(type) && !type.IsAbstract) {
                        // AutoInstantiated itself also matches. Each matched type needs a public parameterless constructor, and the created
                        // instances are not kept.
                        type.GetConstructor(System.Type.EmptyTypes).Invoke(null);
                    }
                }
            }
            catch (System.Reflection.ReflectionTypeLoadException ex) {
                // Loader exceptions are joined into a single message so that the cause of a
                // type-load failure is not lost.
                throw new Exception(Enumerable.Aggregate(ex.LoaderExceptions, "RTLE exceptions: ", (text, loaderException) => text += " " + loaderException));
            }
        }
    }
}
