/*
 * Wraps a FileStream so it can be closed while the system suspends and reopened on resume, keeping
 * the position and buffering writes made in between. RunProcess is the entry point, and it returns
 * the wrapper only when ProcessUtil.CopyMethod is true and the path is on a lettered drive other
 * than C. Each wrapper registers itself in a static list. CleanProject closes every listed file,
 * and AllocateFile reopens them and replays the buffered writes; EditorResolver calls these two on
 * suspend and resume. Locks are taken list first, then instance, except in the constructor, which
 * runs before the instance is shared.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace PRIRORA.EmbeddedUtils
{
    public class ProcessContext : Stream
    {
        /// <summary>
        /// The constructor is protected, so outside code gets instances through RunProcess. The
        /// file is opened before the instance is listed, so an open that throws leaves no entry
        /// behind.
        /// </summary>
        protected ProcessContext(string _path, FileMode _mode, FileAccess _access, FileShare _share)
        {
            // The instance lock guards the file state; the list lock is taken inside it, which is
            // safe here because no other thread can reach this instance yet.
            lock (thisLock)
            {
                ufl_path = _path;
                ufl_mode = _mode;
                ufl_access = _access;
                ufl_share = _share;
                thisFile = new FileStream(_path, _mode, _access, _share);        
                lock (ufl_activeFiles)
                {
                    ufl_activeFiles.Add(this);
                }
            }
        }

        /// <summary>
        /// Holds every open or suspended wrapper; the list object also serves as the lock for the
        /// list.
        /// </summary>
        readonly static List<ProcessContext> ufl_activeFiles = new List<ProcessContext>();

        public static Stream RunProcess(string _path, FileMode _mode, FileAccess _access, FileShare _share)
        {
            if (!PRIRORA.UtilsLib.ProcessUtil.CopyMethod)
            {
                return new FileStream(_path, _mode, _access, _share);
            }
            // Example: "D:\logs\a.txt" gives the root "D:\", which has length 3 and ':' second, so
            // it is wrapped. A UNC root such as "\\srv\share" has '\' second and gets a plain
            // FileStream. ToUpper lets "c:\" match 'C'.
            string fullPath = Path.GetFullPath(_path);
            string rootPath = Path.GetPathRoot(fullPath).ToUpper();
            if (! (rootPath.Length >= 3 && rootPath[1] == ':'))
            {
                return new FileStream(_path, _mode, _access, _share);
            }
            char driveLetter = rootPath[0];
            if (driveLetter == 'C')
            {
                return new FileStream(_path, _mode, _access, _share);
            }
            return new ProcessContext(_path, _mode, _access, _share);
        }

        /// <summary>
        /// Counts every listed stream, including any already suspended: FormatOptions skips those,
        /// but the counter still advances.
        /// </summary>
        internal static int CleanProject()
        {
            int i = 0;
            lock (ufl_activeFiles)
            {
                foreach (ProcessContext tlt in ufl_activeFiles)
                {
                    tlt.FormatOptions();
                    ++i;
                }
            }
            return i;
        }

        internal static int AllocateFile()
        {
            int i = 0;
            lock (ufl_activeFiles)
            {
                // Iterates over a copy because ConnectFunction may remove a stream whose close is
                // pending. The nested lock on the list inside that call is taken again on the same
                // thread, which Monitor allows.
                foreach (ProcessContext tlt in ufl_activeFiles.ToArray())
                {
                    // Only streams that report success are counted; a failed reopen is logged
                    // inside the call and left out of the count.
                    if (tlt.ConnectFunction())
                    {
                        ++i;
                    }
                }
            }
            return i;
        }

        /// <summary>
        /// Saves position, length and capabilities before closing, so the property getters and
        /// suspended writes can keep working from them.
        /// </summary>
        private void FormatOptions()
        {
            lock (thisLock)
            {
                if (thisFile != null)
                {
                    ufl_offset = thisFile.Position;
                    ufl_fileLength = thisFile.Length;
                    isReadable = thisFile.CanRead;
                    isSeekable = thisFile.CanSeek;
                    isWritable = thisFile.CanWrite;
                    thisFile.Dispose();
                    thisFile = null;
                }
            }
        }

        /// <summary>
        /// Returns true if the stream was already open, or if reopening and replaying succeed, even
        /// when a pending close then shuts it. Any exception leaves the stream closed with its
        /// buffered writes kept, and returns false.
        /// </summary>
        private bool ConnectFunction()
        {
            lock (thisLock)
            {
                try
                {
                    if (thisFile != null)
                    {
                        return true;
                    }
                    // Create, Truncate and CreateNew reopen as OpenOrCreate so the existing data
                    // is kept on resume.
                    FileMode mode = (ufl_mode == FileMode.Create || ufl_mode == FileMode.Truncate || ufl_mode == FileMode.CreateNew) ? FileMode.OpenOrCreate : ufl_mode;
                    thisFile = new FileStream(ufl_path, mode, ufl_access, ufl_share);
                    // Buffered writes go in order, each at the offset it was made at, the same
                    // place they would have landed if the file had stayed open.
                    for (int i = 0; i < ufl_stateData.Count; ++i)
                    {
                        thisFile.Position = ufl_stateOffsets[i];
                        thisFile.Write(ufl_stateData[i], 0, ufl_stateData[i].Length);
                    }
                    // Restores the offset tracked while suspended, which is the saved position as
                    // moved by any suspended writes or Position sets.
                    thisFile.Position = ufl_offset;
                    ufl_stateData.Clear();
                    ufl_stateOffsets.Clear();
                    if (ufl_closePending)
                    {
                        thisFile.Dispose();
                        thisFile = null;
                        lock (ufl_activeFiles)
                        {
                            ufl_activeFiles.Remove(this);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("PersistentFile.Resume: {0}.", ex);
                    if (thisFile != null)
                    {
                        FileStream failed = thisFile;
                        thisFile = null;
                        try { failed.Dispose(); }
                        catch (IOException) { }
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// While suspended, the capability getters answer from the values saved by FormatOptions.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                lock (thisLock)
                {
                    return ((thisFile != null) ? thisFile.CanRead : isReadable);
                }
            }
        }

        public override bool CanSeek
        {
            get
            {
                lock (thisLock)
                {
                    return ((thisFile != null) ? thisFile.CanSeek : isSeekable);
                }
            }
        }

        public override bool CanWrite
        {
            get
            {
                lock (thisLock)
                {
                    return ((thisFile != null) ? thisFile.CanWrite : isWritable);
                }
            }
        }

        public override void Flush()
        {
            lock (thisLock)
            {
                if (thisFile != null)
                {
                    thisFile.Flush();
                }
            }
        }

        /// <summary>
        /// While suspended, Length is the saved length, raised by any suspended write that ends
        /// past it.
        /// </summary>
        public override long Length
        {
            get
            {
                lock (thisLock)
                {
                    return ((thisFile != null) ? thisFile.Length : ufl_fileLength);
                }
            }
        }

        public override long Position
        {
            get
            {
                lock (thisLock)
                {
                    return ((thisFile != null) ? thisFile.Position : ufl_offset);
                }
            }
            // Setting Position while suspended only moves the tracked offset, so the next buffered
            // write lands there and resume restores it. Seek, by contrast, throws while suspended.
            set
            {
                lock (thisLock)
                {
                    if (thisFile == null)
                    {
                        ufl_offset = value;
                    }
                    else
                    {
                        thisFile.Position = value;
                    }
                }
            }
        }

        /// <summary>
        /// Read, Seek and SetLength cannot be served from saved state, so each throws while the
        /// file is suspended.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (thisLock)
            {
                if (thisFile == null)
                {
                    throw new IOException("The file is suspended.");
                }
                return thisFile.Read(buffer, offset, count);
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            lock (thisLock)
            {
                if (thisFile == null)
                {
                    throw new IOException("The file is suspended.");
                }
                return thisFile.Seek(offset, origin);
            }
        }

        public override void SetLength(long value)
        {
            lock (thisLock)
            {
                if (thisFile == null)
                {
                    throw new IOException("The file is suspended.");
                }
                thisFile.SetLength(value);
            }
        }

        /// <summary>
        /// While suspended, the bytes are copied, because the caller may reuse its array, and
        /// queued with the current offset. The argument checks stand in for FileStream's, since the
        /// inner stream is not there to do them. Example: with offset 100 and length 120, writing
        /// 50 bytes queues them at 100 and moves both offset and length to 150. A zero count queues
        /// nothing.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (thisLock)
            {
                if (thisFile == null)
                {
                    if (buffer == null) throw new ArgumentNullException("buffer");
                    if (offset < 0) throw new ArgumentOutOfRangeException("offset");
                    if (count < 0) throw new ArgumentOutOfRangeException("count");
                    if (count > 0)
                    {
                        if (offset + count > buffer.Length) throw new ArgumentException();
                        byte[] arr = new byte[count];
                        Array.Copy(buffer, offset, arr, 0, count);
                        ufl_stateOffsets.Add(ufl_offset);
                        ufl_stateData.Add(arr);
                        ufl_offset += count;
                        if (ufl_offset > ufl_fileLength) ufl_fileLength = ufl_offset;
                    }
                }
                else
                {
                    thisFile.Write(buffer, offset, count);
                }
            }
        }

        /// <summary>
        /// Stream.Close calls Dispose(true), which does the actual work.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Base Dispose runs first; with disposing true the stream also leaves the active list
            // so a later suspend or resume skips it. One disposed while suspended with buffered
            // writes stays in the list until resume has written them.
            base.Dispose(disposing);
            if (disposing)
            {
                lock (thisLock)
                {
                    if (thisFile == null && ufl_stateData.Count > 0)
                    {
                        ufl_closePending = true;
                        return;
                    }
                }
                // The locks are taken one after another rather than nested, so this never holds
                // the instance lock while waiting for the list lock that CleanProject and
                // AllocateFile take first.
                lock (ufl_activeFiles)
                {
                    ufl_activeFiles.Remove(this);
                }
                lock (thisLock)
                {
                    if (thisFile != null)
                    {
                        thisFile.Dispose();
                        thisFile = null;
                    }
                }
            }
        }

        private object thisLock = new object();
        /// <summary>
        /// Entry i holds the bytes of the i-th suspended write, and entry i of ufl_stateOffsets
        /// holds its start offset; both lists are cleared together after replay.
        /// </summary>
        List<byte[]> ufl_stateData = new List<byte[]>();
        List<long> ufl_stateOffsets = new List<long>();
        // Disposed while suspended with buffered writes; resume writes them and then closes the file.
        bool ufl_closePending;
        /// <summary>
        /// Null while suspended or after disposal; each member checks it to choose between the real
        /// file and the saved state.
        /// </summary>
        FileStream thisFile;
        /// <summary>
        /// The current offset and length while suspended; they are read only while thisFile is
        /// null.
        /// </summary>
        long ufl_offset, ufl_fileLength;
        /// <summary>
        /// Open arguments kept so the file can be reopened on resume.
        /// </summary>
        string ufl_path;
        FileMode  ufl_mode;
        FileAccess ufl_access;
        FileShare ufl_share;
        /// <summary>
        /// Capabilities captured by FormatOptions and reported while thisFile is null.
        /// </summary>
        bool isReadable, isSeekable, isWritable;
    }
}
