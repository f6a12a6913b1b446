using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// Class that only retains file content for memory files.
    /// </summary>
    public class AssistantInvokerRegistryTree : Stream
    {
        /// <summary>
        /// Null while suspended. Every member checks this field under the instance lock to choose
        /// between the live file and the saved values.
        /// </summary>
        private FileStream urlList;
        private long parentVersion;
        private long childUrl;
        private bool containerCollection;
        private bool categoryEnabled;
        private bool lineList;
        private string userDataID;
        private FileMode categoryID;
        private FileAccess keywordsCount;
        private FileShare queryCache;
        /// <summary>
        /// Per-instance lock guarding the live stream, the saved state and the pending buffers.
        /// </summary>
        private object cancelInitialized = new object();
        /// <summary>
        /// Writes made while suspended, in order. They are replayed on resume, each at the position
        /// it was made at, and then cleared.
        /// </summary>
        private List<byte[]> namesLength = new List<byte[]>();
        private List<long> namesPositions = new List<long>();
        /// <summary>
        /// Disposed while suspended with buffered writes; resume writes them and then closes the file.
        /// </summary>
        private bool closePending;

        /// <summary>
        /// All open wrapped files on unprotected drives. Only Dispose(true) removes an entry, so a
        /// wrapper left undisposed stays listed.
        /// </summary>
        private static readonly List<AssistantInvokerRegistryTree> userDataInitialized =
            new List<AssistantInvokerRegistryTree>();

        /// <summary>
        /// Protected so that callers go through QuoteSymbol, which returns a plain FileStream when
        /// no buffering is needed.
        /// </summary>
        protected AssistantInvokerRegistryTree(string urlList, FileMode cancelInitialized,
            FileAccess parentVersion, FileShare childUrl)
        {
            lock (this.cancelInitialized)
            {
                userDataID = urlList;
                categoryID = (cancelInitialized == FileMode.Create || cancelInitialized == FileMode.CreateNew
                    || cancelInitialized == FileMode.Truncate) ? FileMode.OpenOrCreate : cancelInitialized;
                keywordsCount = parentVersion;
                queryCache = childUrl;

                // Create or open in-memory file.
                this.urlList = new FileStream(urlList, cancelInitialized,
                    parentVersion, childUrl);

                // Save file to restore it on-resume
                lock (userDataInitialized)
                    userDataInitialized.Add(this);
            }
        }

        /// <summary>
        /// In-memory file, if not running on Windows Embedded
        /// or the file is on the protected drive, do not use memory file.
        /// </summary>
        /// <param name="urlList"></param>
        /// <param name="cancelInitialized"></param>
        /// <param name="parentVersion"></param>
        /// <param name="childUrl"></param>
        /// <returns></returns>
        public static Stream QuoteSymbol(string urlList, FileMode cancelInitialized,
            FileAccess parentVersion, FileShare childUrl)
        {
            if (!ProcessUtil.IsRunningOnWindowsEmbedded)
                return new FileStream(urlList, cancelInitialized,
                    parentVersion, childUrl);

            // Get drive
            string fullPath = Path.GetFullPath(urlList);
            // GetPathRoot gives, for example, "c:\" which becomes "C:\". UNC roots like
            // "\\server\share" fail the colon check.
            string drive = Path.GetPathRoot(fullPath).ToUpper();
            // A root shorter than three characters or without a drive colon cannot be matched to a
            // drive letter, so a plain file is used.
            if (drive.Length < 3 || drive[1] != ':') // network share perhaps
                return new FileStream(urlList, cancelInitialized,
                    parentVersion, childUrl);

            char c = drive[0];

            // Protected drive, do not use memory file.
            if (c == MenuAttributeRegistryTree.lastOutput)
                return new FileStream(urlList, cancelInitialized,
                    parentVersion, childUrl);

            // On resume the file is reopened with the same mode, except that Create, CreateNew and
            // Truncate become OpenOrCreate so the existing content is kept.
            return new AssistantInvokerRegistryTree(urlList, cancelInitialized,
                parentVersion, childUrl);
        }

        /// <summary>
        /// Suspend open files.
        /// </summary>
        /// <returns></returns>
        internal static int RebuildImage()
        {
            int n = 0;
            lock (userDataInitialized)
            {
                foreach (AssistantInvokerRegistryTree fstm in userDataInitialized)
                {
                    // Files that are already suspended return early but are still counted, so the
                    // count is the number of registered files, not the number closed.
                    fstm.CheckMenuItem();
                    n++;
                }
            }

            return n;
        }

        /// <summary>
        /// Resume committed files.
        /// </summary>
        /// <returns></returns>
        internal static int ResolveDockingPane()
        {
            int n = 0;
            lock (userDataInitialized)
            {
                // A file whose reopen fails is not counted. It stays suspended and keeps its
                // buffered writes for the next attempt.
                foreach (AssistantInvokerRegistryTree fstm in userDataInitialized.ToArray())
                    if (fstm.HideMethod())
                        n++;
            }

            return n;
        }

        /// <summary>
        /// Close file but keep content.
        /// </summary>
        private void CheckMenuItem()
        {
            lock (cancelInitialized)
            {
                if (urlList == null)
                    return;

                // Save properties
                parentVersion = urlList.Position;
                // Length and the capability flags are saved so that callers get the same answers
                // while the file is closed.
                childUrl = urlList.Length;
                containerCollection = urlList.CanRead;
                categoryEnabled = urlList.CanSeek;
                lineList = urlList.CanWrite;

                // Close file
                urlList.Dispose();
                // Setting the field to null is what switches Read, Seek and SetLength to throwing,
                // and Write to buffering.
                urlList = null;
            }
        }

        /// <summary>
        /// Reopen file and write content from memory.
        /// </summary>
        /// <returns></returns>
        private bool HideMethod()
        {
            lock (cancelInitialized)
            {
                if (urlList != null)
                    return true;

                // Open memory file again
                try
                {
                    urlList = new FileStream(userDataID, categoryID,
                        keywordsCount, queryCache);
                    // Write file: each buffer at the position it was written at, then the
                    // position saved while suspended is restored.
                    for (int i = 0; i < namesLength.Count; i++)
                    {
                        urlList.Position = namesPositions[i];
                        urlList.Write(namesLength[i], 0, namesLength[i].Length);
                    }
                    urlList.Position = parentVersion;
                    // If any reopen or write throws, the buffers are kept and the stream is
                    // closed, so a retry writes them again at the same positions.
                    namesLength.Clear();
                    namesPositions.Clear();
                    if (closePending)
                    {
                        urlList.Dispose();
                        urlList = null;
                        userDataInitialized.Remove(this);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("PersistentFile.Resume: {0}.", e);
                    // Whatever stream the reopen created is closed and false is returned.
                    if (urlList != null)
                    {
                        FileStream failed = urlList;
                        urlList = null;
                        try { failed.Dispose(); }
                        catch (IOException) { }
                    }
                    return false;
                }
            }

            return true;
        }

        public override bool CanRead
        {
            get
            {
                lock (cancelInitialized)
                {
                    if (urlList == null)
                        return containerCollection;
                    return urlList.CanRead;
                }
            }
        }

        public override bool CanSeek
        {
            get
            {
                lock (cancelInitialized)
                {
                    if (urlList == null)
                        return categoryEnabled;
                    return urlList.CanSeek;
                }
            }
        }

        public override bool CanWrite
        {
            get
            {
                lock (cancelInitialized)
                {
                    if (urlList == null)
                        return lineList;
                    return urlList.CanWrite;
                }
            }
        }

        public override void Flush()
        {
            lock (cancelInitialized)
            {
                if (urlList != null)
                    urlList.Flush();
            }
        }

        public override long Length
        {
            get
            {
                lock (cancelInitialized)
                {
                    if (urlList == null)
                        return childUrl;
                    return urlList.Length;
                }
            }
        }

        public override long Position
        {
            get
            {
                lock (cancelInitialized)
                {
                    if (urlList == null)
                        return parentVersion;
                    return urlList.Position;
                }
            }
            set
            {
                lock (cancelInitialized)
                {
                    if (urlList == null)
                        parentVersion = value;
                    else
                        urlList.Position = value;
                }
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (cancelInitialized)
            {
                if (urlList == null)
                    throw new IOException("The file is suspended.");
                return urlList.Read(buffer, offset, count);
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            lock (cancelInitialized)
            {
                if (urlList == null)
                    throw new IOException("The file is suspended.");
                return urlList.Seek(offset, origin);
            }
        }

        public override void SetLength(long value)
        {
            lock (cancelInitialized)
            {
                if (urlList == null)
                    throw new IOException("The file is suspended.");
                urlList.SetLength(value);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (cancelInitialized)
            {
                if (urlList == null)
                {
                    if (buffer == null)
                        throw new ArgumentNullException("buffer");

                    // These checks copy the ones FileStream makes, so bad arguments fail the same
                    // way whether or not the file is suspended.
                    if (offset < 0)
                        throw new ArgumentOutOfRangeException("offset");
                    if (count < 0)
                        throw new ArgumentOutOfRangeException("count");

                    // When suspended, save file content to a memory buffer.
                    if (count > 0)
                    {
                        // With offset=4, count=8 and a 10-byte buffer, 12 > 10 throws. Writing
                        // zero bytes is accepted without copying anything.
                        if (offset + count > buffer.Length)
                            throw new ArgumentException();

                        // The bytes are copied because the caller may reuse its buffer before
                        // resume.
                        byte[] b = new byte[count];
                        Array.Copy(buffer, offset, b, 0, count);
                        namesLength.Add(b);
                        namesPositions.Add(parentVersion);
                        parentVersion += count;
                        if (parentVersion > childUrl)
                            childUrl = parentVersion;
                    }
                }
                else
                    urlList.Write(buffer, offset, count);
            }
        }

        public override void Close()
        {
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // The base Stream Dispose runs first. The file is then unregistered under both locks,
            // in the same order RebuildImage takes them, so suspend cannot see it half removed.
            base.Dispose(disposing);

            if (disposing)
            {
                // Remove file from memory files list
                lock (userDataInitialized)
                lock (cancelInitialized)
                {
                    // A file disposed while suspended with buffered writes stays listed until
                    // resume has written them.
                    if (urlList == null && namesLength.Count > 0)
                    {
                        closePending = true;
                        return;
                    }
                    lock (userDataInitialized)
                        userDataInitialized.Remove(this);

                    if (urlList != null)
                    {
                        // File currently open
                        urlList.Dispose();
                    }
                }
            }
        }
    }
}
