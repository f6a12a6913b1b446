/*
 * Coordinates power suspend and resume on Windows Embedded and keeps chosen file streams usable
 * across them. SelectionContext listens to system power and session events and raises its own
 * suspend, resume and unlock events. On Embedded it also uses a named semaphore and a named
 * manual-reset event, shared between processes, so that one process takes handles to the drives
 * other than C at suspend while the other processes wait at resume until those handles are
 * released. DriveSettings wraps a FileStream that the suspend path closes and the resume path
 * reopens, and it buffers writes in memory in between. A static registry lets CleanAddin and
 * AttachNode reach every instance. At suspend, files are closed before drives are taken; at
 * resume, drives are released before files are reopened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System.Threading;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// Singleton whose construction only registers the EMBED console commands; no system events are
    /// hooked until FormatProcess runs.
    /// </summary>
    public class SelectionContext : Singleton<SelectionContext>
    {
        /// <summary>
        /// Raised when a suspend begins on either power path, and by the CALLSUSP command.
        /// </summary>
        public event Action firstSyncObject;
        /// <summary>
        /// Raised on resume, after files have been reopened on the Embedded path, and by the
        /// CALLRES command.
        /// </summary>
        public event Action generatorMap;
        /// <summary>
        /// Raised when the user session is unlocked.
        /// </summary>
        public event Action managerEnabled;
        /// <summary>
        /// Handles taken for each drive other than C at suspend; non-null only in the process that
        /// took them, and only until resume releases them.
        /// </summary>
        private List<SafeFileHandle> namesPosition = null;
        /// <summary>
        /// Named semaphore shared across processes: the creator adds nothing to its count and each
        /// process that opens the existing one adds one, so at suspend the process that finds it at
        /// zero is the one that takes the drives.
        /// </summary>
        private Semaphore childData = null;
        /// <summary>
        /// Named manual-reset event created signaled; the drive-taking process resets it at suspend
        /// and sets it once the drives are released, and every process waits on it at resume before
        /// reopening files.
        /// </summary>
        private EventWaitHandle lastQuery = null;
        /// <summary>
        /// Drive letter passed to the HORM calls, skipped when taking drives, and never wrapped by
        /// DriveSettings.
        /// </summary>
        public const Char handlerToken = 'C';
        public const char filter = 'D';

        public SelectionContext()
        {
            ToggleComponent();
        }

        // Call this method to enable the embedded tools.
        public void FormatProcess()
        {
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                lastQuery = new EventWaitHandle(true, EventResetMode.ManualReset,
                    "PRIRORA_DriveUnlockedEvent");
                var createdNew = false;
                // Example with three processes: the creator leaves the count at 0 and the other
                // two release once each, giving 2; at suspend two processes take a count with
                // WaitOne(0) and the one that checks last finds zero and takes the drives.
                childData = new Semaphore(0, Int32.MaxValue, "PRIRORA_EmbeddedSuspendResume",
                    out createdNew);
                if (!createdNew) childData.Release();
                // Only one power handler is hooked: the Embedded one adds the HORM, file and drive
                // steps, while the other only raises the suspend and resume events.
                SystemEvents.PowerModeChanged +=
                    new PowerModeChangedEventHandler(SearchQueue);
            }
            else SystemEvents.PowerModeChanged +=
                new PowerModeChangedEventHandler(CheckActivator);
            SystemEvents.SessionSwitch +=
                new SessionSwitchEventHandler(BatchBuildAssembly);
        }

        private void BatchBuildAssembly(Object nextPropStore,
            SessionSwitchEventArgs syncObjectCache)
        {
            // Only an unlock raises managerEnabled; lock, logon and other switch reasons are
            // ignored.
            var attachProperty = syncObjectCache.Reason ==
                SessionSwitchReason.SessionUnlock;
            if (attachProperty) SaveDomain();
        }

        /// <summary>
        /// Power handler used off Windows Embedded; StatusChange and other modes are ignored.
        /// </summary>
        private void CheckActivator(Object nextPropStore,
            PowerModeChangedEventArgs syncObjectCache)
        {
            if (syncObjectCache.Mode == PowerModes.Suspend) CloseLine();
            else if (syncObjectCache.Mode == PowerModes.Resume) UpdateStore();
        }

        /// <summary>
        /// Power handler used on Windows Embedded. Suspend subscribers run first, before the HORM
        /// check, and resume subscribers run last, after files are reopened, whether or not the
        /// check passes.
        /// </summary>
        private void SearchQueue(Object nextPropStore,
            PowerModeChangedEventArgs syncObjectCache)
        {
            if (syncObjectCache.Mode == PowerModes.Suspend) CloseLine();
            // Every step below depends on UpdateDisk for the C drive returning true; otherwise
            // only an error line is printed.
            if (GroupInfo.UpdateDisk(handlerToken))
            {
                if (syncObjectCache.Mode == PowerModes.Suspend)
                {
                    Console.WriteLine("Suspending Windows...");
                    if (GroupInfo.CloseFunction(handlerToken))
                        Console.WriteLine("HORM Active.");
                    else Console.WriteLine("Error: Cannot activate HORM.");
                    // Registered files are closed before any drive is taken; the printed count
                    // includes every registered instance, even ones already closed.
                    int filesFlushed = DriveSettings.CleanAddin();
                    Console.WriteLine("{0} files suspended.", filesFlushed);
                    // A process that can take a semaphore count at once skips the drive loop and
                    // will release that count at resume.
                    if (!childData.WaitOne(0))
                    {
                        namesPosition = new List<SafeFileHandle>();
                        foreach (string driveLetter in Environment.GetLogicalDrives())
                        {
                            // GetLogicalDrives returns roots such as D:\, so the first character
                            // is the letter.
                            char letter = driveLetter[0];
                            if (letter != handlerToken)
                            {
                                // A drive whose handle comes back null is not recorded and so is
                                // not released at resume.
                                SafeFileHandle handle = GroupInfo.ShowXmlFile(letter);
                                if (handle != null)
                                {
                                    namesPosition.Add(handle);
                                    Console.WriteLine("Drive {0} locked.", letter);
                                }
                                else Console.WriteLine("Cannot lock drive {0}.", letter);
                            }
                        }
                        // Reset only after all drives are taken, so the other processes block at
                        // resume until this process sets it again.
                        lastQuery.Reset();
                    }
                }
                else if (syncObjectCache.Mode == PowerModes.Resume)
                {
                    Console.WriteLine("Windows Resumed...");
                    // Recorded before namesPosition is cleared; true means this process took the
                    // drives and therefore holds no semaphore count to give back.
                    bool lockedHere = namesPosition != null;
                    if (namesPosition != null)
                    {
                        foreach (SafeFileHandle handle in namesPosition)
                        {
                            if (!GroupInfo.EditDrive(handle))
                                Console.WriteLine("Error: Cannot unlock drive.");
                        }

                        namesPosition = null;
                        lastQuery.Set();
                    }
                    // The drive-taking process has just set the event and passes straight through;
                    // other processes block here until it does.
                    lastQuery.WaitOne();
                    Console.WriteLine("Drives where unlocked.");
                    // Files are reopened only after the drives are unlocked, and a process that
                    // took a count gives it back afterwards so the next suspend chooses the
                    // locking process in the same way.
                    int filesAttached = DriveSettings.AttachNode();
                    if (!lockedHere) childData.Release();
                    Console.WriteLine("{0} files resumed.", filesAttached);
                }
            }
            else Console.WriteLine("Error: Drive {0} not protected.", handlerToken);
            // Resume subscribers run after the HORM branch, or after the error line when the check
            // fails.
            if (syncObjectCache.Mode == PowerModes.Resume) UpdateStore();
        }

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed on another thread between
        /// the null check and the call cannot cause a call on null; the other two raisers below
        /// follow the same pattern.
        /// </summary>
        private void CloseLine()
        {
            Action emp = firstSyncObject;
            if (emp != null) emp();
        }

        private void UpdateStore()
        {
            Action emp = generatorMap;
            if (emp != null) emp();
        }

        private void SaveDomain()
        {
            Action emp = managerEnabled;
            if (emp != null) emp();
        }

        private void ToggleComponent()
        {
            // Registers an EMBED command group whose commands raise the suspend and resume events
            // by hand and print the Embedded state.
            var base2Array = PathConverter.Instance.OrderStream("EMBED",
                "Windows Embedded commands");
            base2Array.CheckMenuItem(new TreeNodeSerializer("CALLRES",
                "Call registered OnResume callback objects", IncreaseConnection));
            base2Array.CheckMenuItem(new TreeNodeSerializer("CALLSUSP",
                "Call registered OnSuspend callback objects", RegisterVector));
            base2Array.CheckMenuItem(new TreeNodeSerializer("INFO",
                "Show info about embedded config", DetachTextFile));
        }

        private void RegisterVector()
        {
            CloseLine();
        }

        private void IncreaseConnection()
        {
            UpdateStore();
        }

        private void DetachTextFile()
        {
            // HORM state is queried only on Windows Embedded.
            bool runOnEmbedded = ProcessUtil.IsRunningOnWindowsEmbedded;
            Console.WriteLine("Running on Windows Embedded: {0}", runOnEmbedded);
            if (runOnEmbedded)
                Console.WriteLine("HORM on Drive C: is {0}",
                    GroupInfo.AttachContext(handlerToken) ?
                        "Activated" : "Deactivated");
        }
    }

    // Instances of this class are OK for writing write-only log files
    // or read-only files. Do not try to read a file opened with this
    // class. Writings are locally cached while Windows is suspended
    // and fluxed on resume. All operations are thread-safe.
    public class DriveSettings : Stream
    {
        // This object is responsible to lock this class access.
        private Object syncObjectCache = new Object();

        // A list to cache writings while Windows is suspended.
        private List<Byte[]> idHandle = new List<Byte[]>();
        // The position each cached writing was made at.
        private List<Int64> idHandlePositions = new List<Int64>();

        // All instances of this class are registered. See the corresponding
        // two methods below.
        private static readonly List<DriveSettings> nextLock =
            new List<DriveSettings>();

        // This member is closed while Windows is suspended and reopened on resume.
        private FileStream nextPropStore = null;

        // Parameters for FileStream constructor.
        private long activeManager, wrapperDisposed;
        /// <summary>
        /// Path, mode, access and share exactly as given to the constructor, kept so CheckMenuItem
        /// can reopen the file; activeManager and wrapperDisposed above actually hold the position
        /// and length while the stream is closed.
        /// </summary>
        private String firstName;
        private FileMode filterInitialized;
        private FileAccess timerInstance;
        private FileShare firstKeywords;
        /// <summary>
        /// Capability flags saved at close and reported while the stream is closed.
        /// </summary>
        private Boolean outputLength, handlerDisposed, lastUri;
        /// <summary>
        /// Set by Dispose when the object is disposed while closed with writes still buffered;
        /// CheckMenuItem then closes and unregisters it after replaying them.
        /// </summary>
        private Boolean closePending;

        protected DriveSettings(String nextPropStore, FileMode syncObjectCache,
            FileAccess activeManager, FileShare wrapperDisposed)
        {
            lock (this.syncObjectCache)
            {

                firstName = nextPropStore;
                filterInitialized = syncObjectCache;
                timerInstance = activeManager;
                firstKeywords = wrapperDisposed;
                // The file opens here, so a failing open throws before the instance is added to
                // the registry.
                this.nextPropStore = new FileStream(nextPropStore,
                    syncObjectCache, activeManager, wrapperDisposed);
                lock (nextLock) nextLock.Add(this);
            }
        }

        // Call this to create a persistent file instance (in Windows
        // Embedded) on any drive except C:. Use like normal file streams.
        public static Stream SortReference(String nextPropStore,
            FileMode syncObjectCache, FileAccess activeManager,
            FileShare wrapperDisposed)
        {
            // Only a drive letter other than C on Windows Embedded gets a DriveSettings; otherwise
            // a plain FileStream is returned. Example: d:\logs\a.txt has root D:\ after ToUpper,
            // length 3 with a colon at index 1, letter D, so it is wrapped; \\server\share\a.txt
            // has no colon at index 1 and is not.
            if (!ProcessUtil.IsRunningOnWindowsEmbedded)
                return new FileStream(nextPropStore, syncObjectCache,
                    activeManager, wrapperDisposed);
            // Relative paths are resolved against the current directory so their drive is known;
            // ToUpper lets c:\ match the uppercase handler letter.
            var fullName = Path.GetFullPath(nextPropStore);
            var rootPath = Path.GetPathRoot(fullName).ToUpper();
            if (rootPath.Length < 3 || rootPath[1] != ':')
                return new FileStream(nextPropStore, syncObjectCache,
                    activeManager, wrapperDisposed);
            char driveLetter = rootPath[0];
            if (driveLetter == SelectionContext.handlerToken)
                return new FileStream(nextPropStore, syncObjectCache,
                    activeManager, wrapperDisposed);
            return new DriveSettings(nextPropStore, syncObjectCache,
                activeManager, wrapperDisposed);
        }

        /// <summary>
        /// Closes each registered instance under the registry lock and returns how many are
        /// registered, not how many were open.
        /// </summary>
        internal static int CleanAddin()
        {
            var count = 0;
            lock (nextLock)
            {
                foreach (var f in nextLock)
                {
                    f.InsertSymbol();
                    ++count;
                }
            }
            return count;
        }

        internal static int AttachNode()
        {
            var count = 0;
            lock (nextLock)
            {
                // Iterates a copy because CheckMenuItem may remove its own instance from nextLock;
                // its nested lock on nextLock succeeds because this thread already holds it.
                foreach (var f in nextLock.ToArray())
                    if (f.CheckMenuItem()) ++count;
            }
            return count;
        }

        /// <summary>
        /// Saves position, length and capabilities before disposing, so the overridden members can
        /// report them and buffered writes start from the saved position while the stream is null.
        /// </summary>
        private void InsertSymbol()
        {
            lock (syncObjectCache)
            {
                if (nextPropStore != null)
                {
                    activeManager = nextPropStore.Position;
                    wrapperDisposed = nextPropStore.Length;
                    outputLength = nextPropStore.CanRead;
                    handlerDisposed = nextPropStore.CanSeek;
                    lastUri = nextPropStore.CanWrite;
                    nextPropStore.Dispose();
                    nextPropStore = null;
                }
            }
        }

        /// <summary>
        /// Returns true when the file is already open or has been reopened and replayed, and false
        /// when reopening or replaying throws.
        /// </summary>
        private Boolean CheckMenuItem()
        {
            lock (syncObjectCache)
            {
                if (nextPropStore != null) return true;
                try
                {
                    // The file is reopened with the same access and share it was first opened
                    // with, and with a mode that neither creates nor truncates it. The buffered
                    // writes are replayed in order, each at the position it was made at, and the
                    // saved position is restored afterwards.
                    var mode = filterInitialized == FileMode.Create ||
                        filterInitialized == FileMode.CreateNew ||
                        filterInitialized == FileMode.Truncate ? FileMode.Open : filterInitialized;
                    // Example: a file first opened with Create is reopened with Open, so what was
                    // written before suspend survives and the buffered writes land on top of it.
                    nextPropStore = new FileStream(firstName, mode,
                        timerInstance, firstKeywords);
                    for (var i = 0; i < idHandle.Count; ++i)
                    {
                        nextPropStore.Position = idHandlePositions[i];
                        nextPropStore.Write(idHandle[i], 0, idHandle[i].Length);
                    }
                    // Restores the position tracked while closed, which buffered writes or a
                    // Position set may have moved away from the saved one.
                    nextPropStore.Position = activeManager;
                    idHandle.Clear();
                    idHandlePositions.Clear();
                    // A stream that was closed while writes were buffered is closed now that they
                    // are written.
                    if (closePending)
                    {
                        nextPropStore.Dispose();
                        nextPropStore = null;
                        lock (nextLock) nextLock.Remove(this);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("PersistentFile.Resume: {0}.", e);
                    // The stream is closed again, so later writes keep going to the buffer until
                    // the next resume replays it.
                    if (nextPropStore != null)
                    {
                        try { nextPropStore.Dispose(); }
                        catch (IOException) { }
                        nextPropStore = null;
                    }
                    return false;
                }
                return true;
            }
        }

        // The following are instance members exported from FileStream.

        public override Boolean CanRead
        {
            get
            {
                lock (syncObjectCache)
                {
                    // While closed, the value saved at close is returned; the same holds for
                    // CanSeek and CanWrite below.
                    return nextPropStore == null ? outputLength : nextPropStore.CanRead;
                }
            }
        }

        public override Boolean CanSeek
        {
            get
            {
                lock (syncObjectCache)
                {
                    return nextPropStore == null ? handlerDisposed : nextPropStore.CanSeek;
                }
            }
        }

        public override Boolean CanWrite
        {
            get
            {
                lock (syncObjectCache)
                {
                    return nextPropStore == null ? lastUri : nextPropStore.CanWrite;
                }
            }
        }

        public override void Flush()
        {
            lock (syncObjectCache)
            {
                // While closed there is nothing to flush; buffered writes stay in memory until
                // resume.
                if (nextPropStore != null) nextPropStore.Flush();
            }
        }

        public override Int64 Length
        {
            get
            {
                lock (syncObjectCache)
                {
                    // While closed this is the saved length, grown by any buffered write that ends
                    // past it.
                    return nextPropStore == null ? wrapperDisposed : nextPropStore.Length;
                }
            }
        }

        public override Int64 Position
        {
            get
            {
                lock (syncObjectCache)
                {
                    return nextPropStore == null ? activeManager : nextPropStore.Position;
                }
            }

            set
            {
                lock (syncObjectCache)
                {
                    // While closed only the tracked position moves; the next buffered write is
                    // recorded at it.
                    if (nextPropStore == null) activeManager = value;
                    else nextPropStore.Position = value;
                }
            }
        }

        public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
        {
            int numBytes;
            lock (syncObjectCache)
            {
                // Reads, seeks and length changes are not buffered, so they throw while the file
                // is closed.
                if (nextPropStore == null) throw new IOException("The file is suspended.");
                else numBytes = nextPropStore.Read(buffer, offset, count);
            }
            return numBytes;
        }

        public override Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            Int64 pos;
            lock (syncObjectCache)
            {
                if (nextPropStore == null) throw new IOException("The file is suspended.");
                else pos = nextPropStore.Seek(offset, origin);
            }
            return pos;
        }

        public override void SetLength(Int64 value)
        {
            lock (syncObjectCache)
            {
                if (nextPropStore == null) throw new IOException("The file is suspended.");
                else nextPropStore.SetLength(value);
            }
        }

        public override void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            lock (syncObjectCache)
            {
                if (nextPropStore == null)
                {
                    // write to memory
                    if (buffer == null) throw new ArgumentNullException("buffer");
                    // Arguments are checked here because no FileStream sees them while closed; a
                    // zero count buffers nothing and moves nothing.
                    if (offset < 0) throw new ArgumentOutOfRangeException("offset");
                    if (count < 0) throw new ArgumentOutOfRangeException("count");
                    if (count > 0)
                    {
                        if (offset + count > buffer.Length) throw new ArgumentException();
                        // The bytes are copied because the caller may reuse its buffer before
                        // resume replays them.
                        var data = new byte[count];
                        Array.Copy(buffer, offset, data, 0, count);
                        idHandle.Add(data);
                        // Example: at position 100 and length 100, writing 20 bytes records an
                        // entry at 100 and moves position and length to 120; then setting Position
                        // to 50 and writing 10 records an entry at 50, moves position to 60 and
                        // leaves length at 120.
                        idHandlePositions.Add(activeManager);
                        activeManager += count;
                        if (activeManager > wrapperDisposed) wrapperDisposed = activeManager;
                    }
                }
                else nextPropStore.Write(buffer, offset, count);
            }
        }

        public override void Close()
        {
            // Stream.Close calls Dispose(true), so closing follows the same path as disposing.
            base.Close();
        }

        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            // The work below runs only when disposing is true.
            if (disposing)
            {
                lock (syncObjectCache)
                {
                    // Writes still buffered while suspended are kept, and resume closes the file
                    // once it has written them.
                    if (nextPropStore == null && idHandle.Count > 0)
                    {
                        closePending = true;
                        return;
                    }
                }
                // The instance lock is released before the registry lock is taken, so this thread
                // never waits on nextLock while holding the instance lock that AttachNode takes
                // after nextLock.
                lock (nextLock) nextLock.Remove(this);
                lock (syncObjectCache)
                {
                    // An instance closed by suspend with nothing buffered has no stream and is
                    // only unregistered.
                    if (nextPropStore != null)
                    {
                        nextPropStore.Dispose();
                    }
                }
            }
        }
    }
}
