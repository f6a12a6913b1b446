/*
 * Wraps files on lettered drives other than C in a Stream whose inner FileStream can be closed
 * during a system suspend and reopened afterwards, with writes made in between kept in memory.
 * NavigateActivator picks between a plain FileStream and the wrapper, and each wrapper joins a
 * static registry. DeleteBuilder walks that registry at suspend, saving each stream's position,
 * length and capabilities before closing it; ClearPackage walks it at resume, reopening each file
 * and writing the queued buffers. While closed, writes and Position changes move the saved values,
 * the capability and Length properties report them, and reads, seeks and SetLength throw
 * IOException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Permissions;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// Controls the "granularity" of HORM :-)
    /// </summary>
    public class GroupQueue : Stream
    {
        /// <summary>
        /// Registry of wrappers shared by all instances and guarded by locking the list itself; a
        /// wrapper leaves it on dispose, or after its deferred close at resume.
        /// </summary>
        private static readonly List<GroupQueue> containerCount = new List<GroupQueue>();
        /// <summary>
        /// Inner stream; null exactly while suspended, which every member checks under the instance
        /// lock.
        /// </summary>
        private FileStream lastLine = null;
        /// <summary>
        /// Per-instance lock over the inner stream and saved state; the suspend and resume walks
        /// take it inside the registry lock.
        /// </summary>
        private object userDataID = new object();
        /// <summary>
        /// Saved position and length while suspended; both advance as writes are queued.
        /// </summary>
        private long fontID, rootHandler;
        private string firstGenerator;
        private FileMode timerInstance;
        private FileAccess lastData;
        private FileShare keywordsList;
        private bool parentLock, activeTimer, activeOutput;
        /// <summary>
        /// Queued buffers and the position each was written at, kept in step index by index.
        /// </summary>
        private List<byte[]> currentOptions = new List<byte[]>();
        private List<long> queuedPositions = new List<long>();
        // Disposed while suspended with queued writes; resume writes them and then closes the file.
        private bool closePending;

        /// <summary>
        /// The wrapper is returned only under BatchBuildProcess, for a full path whose root is a
        /// drive letter and colon other than C; UNC roots, which lack ':' second, and drive C get a
        /// plain FileStream. Example: "d:\log.txt" has root "D:\" and gets a wrapper.
        /// </summary>
        public static Stream NavigateActivator(string lastLine, FileMode userDataID, FileAccess fontID, FileShare rootHandler)
        {
            if (ProcessUtil.BatchBuildProcess)
            {
                String aFileName = Path.GetFullPath(lastLine);
                String aRoot = Path.GetPathRoot(aFileName).ToUpper();
                if (aRoot.Length < 3 || aRoot[1]!=':')
                    return new FileStream(lastLine, userDataID, fontID, rootHandler);
                char c = aRoot[0];
                if(c=='C')
                    return new FileStream(lastLine, userDataID, fontID, rootHandler);
                return new GroupQueue(lastLine, userDataID, fontID, rootHandler);
            }
            else
                return new FileStream(lastLine, userDataID, fontID, rootHandler);
        }

        /// <summary>
        /// The file opens at once with the caller's arguments, so an opening failure throws before
        /// registration; the arguments are kept for reopening.
        /// </summary>
        protected GroupQueue(string lastLine, FileMode userDataID, FileAccess fontID, FileShare rootHandler)
        {
            lock (this.userDataID)
            {
                this.firstGenerator = lastLine;
                this.timerInstance = userDataID;
                this.lastData = fontID;
                this.keywordsList = rootHandler;
                this.lastLine = new System.IO.FileStream(lastLine, userDataID, fontID, rootHandler);
                lock (containerCount)
                    containerCount.Add(this);
            }
        }

        /// <summary>
        /// Every registered wrapper is counted, including any already suspended, since SelectDrive
        /// does nothing for those.
        /// </summary>
        internal static int DeleteBuilder()
        {
            int aCount = 0;
            lock (containerCount)
            {
                foreach (GroupQueue f in containerCount)
                {
                    f.SelectDrive();
                    aCount++;
                }
            }
            return aCount;
        }

        internal static int ClearPackage()
        {
            int aCount = 0;
            lock (containerCount)
            {
                // A copy is walked because EditImage can remove a wrapper whose close was
                // deferred; wrappers already open count, those whose reopen failed do not.
                foreach (GroupQueue f in containerCount.ToArray())
                {
                    if (f.EditImage())
                        aCount++;
                }
            }
            return aCount;
        }

        /// <summary>
        /// State is saved before disposing so the properties read while suspended match the stream
        /// as closed; a second call finds the stream null and keeps the first save.
        /// </summary>
        private void SelectDrive()
        {
            lock (this.userDataID)
            {
                if (this.lastLine != null)
                {
                    this.fontID = this.lastLine.Position;
                    this.rootHandler = this.lastLine.Length;
                    this.parentLock = this.lastLine.CanRead;
                    this.activeTimer = this.lastLine.CanSeek;
                    this.activeOutput = this.lastLine.CanWrite;
                    this.lastLine.Dispose();
                    this.lastLine = null;
                }
            }
        }

        /// <summary>
        /// Reopens with the original access and share, writes the queued buffers in the order they
        /// arrived, each at the position saved with it, and seeks to the saved position.
        /// </summary>
        private bool EditImage()
        {
            lock (this.userDataID)
            {
                if (this.lastLine != null)
                    return true;
                try
                {
                    // Reopening keeps the existing contents; the file is neither truncated nor
                    // opened for append.
                    this.lastLine = new System.IO.FileStream(this.firstGenerator,
                        this.timerInstance == FileMode.Open ? FileMode.Open : FileMode.OpenOrCreate, this.lastData,
                        this.keywordsList);
                    // Example: at position 100, with 10 and 20 bytes queued while suspended, the
                    // data lands at bytes 100 to 129.
                    // Each queued buffer is written at the position saved with it, and the queue
                    // is then cleared.
                    int i = 0;
                    foreach (byte[] aData in this.currentOptions)
                    {
                        this.lastLine.Position = this.queuedPositions[i++];
                        this.lastLine.Write(aData, 0, aData.Length);
                    }
                    this.currentOptions.Clear();
                    this.queuedPositions.Clear();
                    // The saved position was already moved past the queued writes, so in the
                    // example above the stream continues at 130.
                    this.lastLine.Position = this.fontID;
                    // A close requested while suspended finishes here after the queued data is
                    // written; the registry lock is already held by ClearPackage on this thread
                    // and Monitor locks are reentrant.
                    if (this.closePending)
                    {
                        this.lastLine.Dispose();
                        this.lastLine = null;
                        lock (containerCount)
                            containerCount.Remove(this);
                    }
                }
                catch (System.Exception e)
                {
                    // A failure before the queue is cleared leaves queue and saved position
                    // unchanged, so buffers already written are written again at the same
                    // positions next time.
                    System.Console.WriteLine("PersistentFile.Resume: {0}.", e);
                    // The stream is closed again, so later writes keep going to the queue until the
                    // next resume writes it.
                    if (this.lastLine != null)
                    {
                        try { this.lastLine.Dispose(); }
                        catch (System.IO.IOException) { }
                        this.lastLine = null;
                    }
                    return false;
                }

                // Changes are not permanently saved (it's just a memory trick)
                // Must keep the persistent copy on drives to reuse on resume ops
                return true;
            }
        }

        public override bool CanRead
        {
            get
            {
                lock (this.userDataID)
                {
                    // While suspended the flags saved at suspend are returned, so a caller
                    // checking CanWrite still sees a writable file and its writes are queued.
                    return this.lastLine != null ? this.lastLine.CanRead : this.parentLock;
                }
            }
        }
        public override bool CanSeek
        {
            get
            {
                lock (this.userDataID)
                {
                    return this.lastLine != null ? this.lastLine.CanSeek : this.activeTimer;
                }
            }
        }
        public override bool CanWrite
        {
            get
            {
                lock (this.userDataID)
                {
                    return this.lastLine != null ? this.lastLine.CanWrite : this.activeOutput;
                }
            }
        }
        /// <summary>
        /// Nothing is flushed while suspended; queued buffers reach the file only on resume.
        /// </summary>
        public override void Flush()
        {
            lock (this.userDataID)
            {
                if (this.lastLine != null)
                    this.lastLine.Flush();
            }
        }
        public override long Length
        {
            get
            {
                lock (this.userDataID)
                {
                    // While suspended this is the saved length, raised when queued writes run past
                    // it; example: length 100, position 90, a 20-byte write makes it 110.
                    return this.lastLine != null ? this.lastLine.Length : this.rootHandler;
                }
            }
        }
        public override long Position
        {
            get
            {
                lock (this.userDataID)
                {
                    return this.lastLine != null ? this.lastLine.Position : this.fontID;
                }
            }
            set
            {
                lock (this.userDataID)
                {
                    if (this.lastLine != null)
                    {
                        this.lastLine.Position = value;
                    }
                    else
                    {
                        // While suspended, setting the position only changes the saved value,
                        // which is where the next queued write lands on reopen.
                        this.fontID = value;
                    }
                }
            }
        }
        /// <summary>
        /// Reads, seeks and SetLength cannot be queued, so callers touching a file during a suspend
        /// must handle IOException.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (this.userDataID)
            {
                if (this.lastLine == null)
                    throw new System.IO.IOException("The file is suspended.");
                return this.lastLine.Read(buffer, offset, count);
            }
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            lock (this.userDataID)
            {
                if (this.lastLine == null)
                    throw new System.IO.IOException("The file is suspended.");
                return this.lastLine.Seek(offset, origin);
            }
        }
        public override void SetLength(long value)
        {
            lock (this.userDataID)
            {
                if (this.lastLine == null)
                    throw new System.IO.IOException("The file is suspended.");
                this.lastLine.SetLength(value);
            }
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (this.userDataID)
            {
                if (this.lastLine == null)
                {
                    // These checks follow FileStream's argument rules; a zero count queues
                    // nothing.
                    if (buffer == null) throw new ArgumentNullException("buffer");
                    if (offset < 0) throw new ArgumentOutOfRangeException("offset");
                    if (count < 0) throw new ArgumentOutOfRangeException("count");
                    if (count > 0)
                    {
                        if (offset + count > buffer.Length) throw new ArgumentException();

                        byte[] aData = new byte[count];
                        // The bytes are copied because the caller may reuse its buffer after Write
                        // returns.
                        Array.Copy(buffer, offset, aData, 0, count);

                        currentOptions.Add(aData);
                        queuedPositions.Add(this.fontID);
                        this.fontID += count;
                        if (this.fontID > this.rootHandler)
                            this.rootHandler = this.fontID;
                    }
                }
                else
                    this.lastLine.Write(buffer, offset, count);
            }
        }
        public override void Close()
        {
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // The base Stream.Close routes into Dispose(true), so this is also where closing
            // unregisters the wrapper and releases the inner stream. One closed while suspended
            // with queued writes stays registered, and the next resume writes them and closes it.
            base.Dispose(disposing);
            if (disposing)
            {
                lock (this.userDataID)
                {
                    // Only a suspended wrapper with queued data defers; one suspended with nothing
                    // queued is simply removed.
                    if (this.lastLine == null && this.currentOptions.Count > 0)
                    {
                        this.closePending = true;
                        return;
                    }
                }
                // The two locks are taken one after the other, never nested, so this path never
                // holds the instance lock while waiting for the registry lock that the suspend and
                // resume walks take first.
                lock (containerCount)
                    containerCount.Remove(this);
                lock (this.userDataID)
                {
                    if (this.lastLine != null)
                        this.lastLine.Dispose();
                }
            }
        }
    }
}
