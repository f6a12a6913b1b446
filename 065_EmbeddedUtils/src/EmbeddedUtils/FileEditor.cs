using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.EmbeddedUtils {
    // A file stream on a non-system drive that is closed while Windows
    // is suspended and reopened on resume.
    public class FileEditor : System.IO.Stream {
        // Actual file is closed and opened.
        FileStream actualPersistent;

        /// <summary>
        /// Snapshot taken at suspend, served by the properties while the physical stream is closed.
        /// </summary>
        long persistentPosition;
        long persistentLength;
        string persistentPath;
        FileMode persistentMode;
        FileAccess persistentAccess;
        FileShare persistentShare;

        // State from last close.
        bool lastCanRead;
        bool lastCanSeek;
        bool lastCanWrite;

        // Just for locking and switching.
        static readonly List<FileEditor> stack
          = new List<FileEditor>();
        /// <summary>
        /// Per-instance lock guarding actualPersistent and the cache. Dispose does not hold it while
        /// taking the static stack lock, which keeps lock order consistent with SuspendAll.
        /// </summary>
        readonly object stackLock
          = new object();

        // Writes made while the file is suspended are cached here.
        readonly List<byte[]> persistentCache
          = new List<byte[]>();
        // Position at which each cached write belongs.
        readonly List<long> persistentCachePositions
          = new List<long>();
        // Disposed while suspended with cached writes; Resume writes them and then closes the file.
        bool closePending;

        /// <summary>
        /// If the FileStream constructor throws, the instance is never added to stack, so it is
        /// never suspended or resumed.
        /// </summary>
        protected FileEditor( string path,
          FileMode mode,
          FileAccess access,
          FileShare share ) {

            // Opens physical. If that fails, no effort is made to
            // open later for this instance.
            lock ( stackLock ) {
                persistentPath = path;
                persistentMode = mode;
                persistentAccess = access;
                persistentShare = share;

                actualPersistent
                  = new FileStream( path, mode, access, share );

                lock ( stack )
                    stack.Add( this );
            }
        }

        /// <summary>
        /// Factory: returns a plain FileStream off Embedded, for roots that are not "X:\" form
        /// (e.g. UNC paths) and for the system drive; only other lettered drives get a suspendable
        /// wrapper.
        /// </summary>
        public static Stream SortVector(
          string path,
          FileMode mode,
          FileAccess access,
          FileShare share ) {

            if ( !ProcessUtil.IsRunningOnWindowsEmbedded )
                return new FileStream( path, mode, access, share );

            string s = Path.GetFullPath( path );
            // Root such as "d:\" is uppercased to "D:\" so the letter compares against the
            // uppercase constant.
            string d = Path.GetPathRoot( s ).ToUpper();

            if ( d.Length < 3 || d[1] != ':' )
                return new FileStream( path, mode, access, share );

            char l = d[0];
            if ( l == DatabaseStack.windowList )
                return new FileStream( path, mode, access, share );

            return new FileEditor( path, mode, access, share );
        }

        /// <summary>
        /// Counts every registered file, including ones already closed, since Suspend does nothing
        /// on those.
        /// </summary>
        internal static int SuspendAll() {
            int c = 0;
            lock ( stack ) {
                foreach ( FileEditor ps in stack ) {
                    ps.Suspend();
                    c++;
                }
            }
            return c;
        }

        internal static int ResumeAll() {
            int c = 0;
            lock ( stack ) {
                foreach ( FileEditor ps in stack.ToArray() ) {
                    if ( ps.Resume() )
                        c++;
                }
            }
            return c;
        }

        // Closes the physical file and stores its state.
        private void Suspend() {

            lock ( stackLock ) {
                if ( actualPersistent != null ) {
                    persistentPosition = actualPersistent.Position;
                    persistentLength = actualPersistent.Length;
                    lastCanRead = actualPersistent.CanRead;
                    lastCanSeek = actualPersistent.CanSeek;
                    lastCanWrite = actualPersistent.CanWrite;
                    actualPersistent.Dispose();
                    actualPersistent = null;
                }
            }
        }

        // Attempt to reopen the physical file.
        private bool Resume() {
            lock ( stackLock ) {
                if ( actualPersistent != null )
                    return true;
                try {
                    // Reopens with Open instead of a mode that truncates or creates anew, which would
                    // discard existing contents before the position is restored.
                    FileMode m = persistentMode == FileMode.Create || persistentMode == FileMode.Truncate
                      || persistentMode == FileMode.CreateNew ? FileMode.Open : persistentMode;
                    actualPersistent
                      = new FileStream( persistentPath, m, persistentAccess, persistentShare );
                    // Cached writes replay at the positions they were made at, in their original
                    // order, so writes made while suspended land where they would have gone.
                    for ( int i = 0; i < persistentCache.Count; i++ ) {
                        actualPersistent.Position = persistentCachePositions[i];
                        actualPersistent.Write( persistentCache[i], 0, persistentCache[i].Length );
                    }
                    actualPersistent.Position = persistentPosition;
                    // On a failed replay the cache is not cleared, so a later successful Resume
                    // writes it all again.
                    persistentCache.Clear();
                    persistentCachePositions.Clear();
                    if ( closePending ) {
                        actualPersistent.Dispose();
                        actualPersistent = null;
                        lock ( stack )
                            stack.Remove( this );
                    }
                }
                catch ( Exception exc ) {
                    if ( actualPersistent != null ) {
                        FileStream f = actualPersistent;
                        actualPersistent = null;
                        try { f.Dispose(); } catch ( Exception ) { }
                    }
                    Console.WriteLine( "PersistentFile.Resume: {0}.", exc );
                    return false;
                }
            }
            return true;
        }

        public override bool CanRead {
            get {
                lock ( stackLock ) {
                    return actualPersistent == null
                      ? lastCanRead : actualPersistent.CanRead;
                }
            }
        }

        public override bool CanSeek {
            get {
                lock ( stackLock ) {
                    return actualPersistent == null
                      ? lastCanSeek
                      : actualPersistent.CanSeek;
                }
            }
        }

        public override bool CanWrite {
            get {
                lock ( stackLock ) {
                    return actualPersistent == null
                      ? lastCanWrite
                      : actualPersistent.CanWrite;
                }
            }
        }

        public override void Flush( ) {
            lock ( stackLock ) {
                if ( actualPersistent != null )
                    actualPersistent.Flush();
            }
        }

        public override long Length {
            get {
                lock ( stackLock ) {
                    return actualPersistent == null
                      ? persistentLength
                      : actualPersistent.Length;
                }
            }
        }

        public override long Position {
            get {
                lock ( stackLock ) {
                    return actualPersistent == null
                      ? persistentPosition
                      : actualPersistent.Position;
                }
            }
            set {
                lock ( stackLock ) {
                    if ( actualPersistent == null )
                        persistentPosition = value;
                    else
                        actualPersistent.Position = value;
                }
            }
        }

        /// <summary>
        /// Reads, seeks and SetLength fail while suspended instead of waiting; only writes and
        /// Position are buffered.
        /// </summary>
        public override int Read( byte[] buffer, int offset, int count ) {
            lock ( stackLock ) {
                if ( actualPersistent == null )
                    throw new IOException(
                      "The file is suspended." );
                return actualPersistent.Read( buffer, offset, count );
            }
        }

        public override long Seek( long offset, SeekOrigin origin ) {
            lock ( stackLock ) {
                if ( actualPersistent == null )
                    throw new IOException(
                      "The file is suspended." );
                return actualPersistent.Seek( offset, origin );
            }
        }

        public override void SetLength( long value ) {
            lock ( stackLock ) {
                if ( actualPersistent == null )
                    throw new IOException(
                      "The file is suspended." );
                actualPersistent.SetLength( value );
            }
        }

        /// <summary>
        /// While suspended, copies the bytes because the caller may reuse its buffer. Zero-length
        /// writes are dropped, and the same argument checks FileStream would make are applied.
        /// </summary>
        public override void Write( byte[] buffer, int offset, int count ) {
            lock ( stackLock ) {
                if ( actualPersistent == null ) {
                    // To cache.

                    if ( buffer == null )
                        throw new ArgumentNullException( "buffer" );
                    if ( offset < 0 )
                        throw new ArgumentOutOfRangeException( "offset" );
                    if ( count < 0 )
                        throw new ArgumentOutOfRangeException( "count" );
                    if ( count > 0 ) {
                        if ( offset + count > buffer.Length )
                            throw new ArgumentException();
                        byte[] b = new byte[count];
                        Array.Copy( buffer, offset, b, 0, count );
                        persistentCache.Add( b );
                        persistentCachePositions.Add( persistentPosition );
                        persistentPosition += count;
                        if ( persistentPosition > persistentLength )
                            persistentLength = persistentPosition;
                    }
                }
                else
                    actualPersistent.Write( buffer, offset, count );
            }
        }

        public override void Close( ) {
            base.Close();
        }

        /// <summary>
        /// Unregisters before closing the physical stream so SuspendAll and ResumeAll never touch a
        /// disposed instance. One disposed while suspended with cached writes stays registered, and
        /// the next Resume writes them and closes it.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            base.Dispose( disposing );
            if ( disposing ) {
                lock ( stackLock ) {
                    if ( actualPersistent == null && persistentCache.Count > 0 ) {
                        closePending = true;
                        return;
                    }
                }
                lock ( stack )
                    stack.Remove( this );
                lock ( stackLock ) {
                    if ( actualPersistent != null )
                        actualPersistent.Dispose();
                }
            }
        }

    }
}
