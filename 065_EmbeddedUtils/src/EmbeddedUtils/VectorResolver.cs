using System;
using System.IO;
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// Instances of this class work as <a href="http://msdn.microsoft.com/en-us/library/system.io.filestream.aspx">FileStream</a> objects
    /// plus a few extra features related to Windows Embedded usage.
    /// First of all, it works as a normal file stream when the application is not running on
    /// Windows Embedded.
    /// When running on Windows Embedded, only files on drives other than the system drive
    /// are opened as instances of this class.
    /// It can be suspended and resumed. Suspend flushes changes in the file to the file
    /// system and closes the underlying file stream. Resume reopens the file stream and writes
    /// back buffered changes, so that no data is lost.
    /// The FindDockingPane method can be called repeatedly for a previously suspended stream; it will just
    /// return the stream, as FileStream itself would do.
    /// If you call Dispose() on a suspended file with buffered changes, the next resume writes them
    /// back and then closes the file; a suspended file without buffered changes is not re-opened.
    /// Users should take care of suspending and resuming. Running multiple instances of interactive
    /// apps or non-trivial batch files on Embedded systems without coordination may result in issues.
    /// This class also has a couple of static methods, CleanTextFile and
    /// UnregisterProcess, which call Suspend/Resume on all registered
    /// instances.
    /// </summary>
    public class VectorResolver : Stream
    {
        private static readonly List<VectorResolver> dataMap = new List<VectorResolver>();

        /// <summary>
        /// Each instance locks its own object for its own state, and takes the shared list's lock
        /// separately when it touches the registry.
        /// </summary>
        private readonly object sessionPosition = new object();  // this lock object MUST be a sibling of the list that contains this instance and MUST be unique per instance

        private FileStream childHandler;            // Underlying file stream
        private long idInstance;                    // Saved position of the file if suspended
        private long userDataAvailable;                  // Saved length of the file if suspended
        private string containerInstance;                 // Parameter passed to CreateFile
        private FileMode nameHandle;
        private FileAccess firstVersion;
        private FileShare nameLength;
        private bool namesList;               // Saved read state
        private bool firstOptions;               // Saved seek state
        private bool activeCancel;              // Saved write state
        private List<byte[]> idMap = new List<byte[]>();   // Saved written data with offset 0, while the file is suspended
        private List<long> idMapPositions = new List<long>();   // Position each saved write was made at
        private bool closePending;              // Disposed while suspended with saved data

        // One should use the static method to open this type of stream
        protected VectorResolver( string childHandler, FileMode sessionPosition, FileAccess idInstance, FileShare userDataAvailable )
        {
            // The stream is registered only after the FileStream opens. If the open throws, the
            // instance never enters the list and is never suspended.
            lock ( this.sessionPosition )
            {
                containerInstance = childHandler;
                nameHandle = sessionPosition;
                firstVersion = idInstance;
                nameLength = userDataAvailable;
                this.childHandler = new FileStream( childHandler, sessionPosition, idInstance, userDataAvailable );
                if ( sessionPosition == FileMode.Create || sessionPosition == FileMode.CreateNew || sessionPosition == FileMode.Truncate )
                    nameHandle = FileMode.Open;
                lock ( dataMap )
                    dataMap.Add( this );
            }
        }

        /// <summary>
        /// This method must be used to open a new file stream to be suspendable/resumable.
        /// In effect, it just returns a FileStream instance on non-Windows Embedded machines,
        /// or on Windows Embedded machines when accessing drive C: or a path without a drive letter.
        /// Otherwise (embedded systems accessing other disks) it returns an instance of the this class.
        /// </summary>
        /// <param name="childHandler">The file to work with.</param>
        /// <param name="sessionPosition">How the file should be opened (create, append, open, etc).</param>
        /// <param name="idInstance">Requested access type (read, write or read/write).</param>
        /// <param name="userDataAvailable">Preferred file sharing mode.</param>
        /// <returns>A Stream instance.</returns>
        public static Stream FindDockingPane( string childHandler, FileMode sessionPosition, FileAccess idInstance, FileShare userDataAvailable )
        {
            if ( ! ProcessUtil.IsRunningOnWindowsEmbedded ) // Regular file stream if not on embedded
                return new FileStream( childHandler, sessionPosition, idInstance, userDataAvailable );

            string full = Path.GetFullPath( childHandler );
            // Upper-cased so the drive letter compares with AssistantLoader.cancel regardless of
            // how the path was typed.
            string root = Path.GetPathRoot( full ).ToUpper();

            // A drive root looks like "D:\" (3 characters with ':' second). UNC roots such as
            // "\\server\share" fail this test and get a plain FileStream.
            if ( root.Length < 3 || root[ 1 ] != ':' )  // Regular file stream on network and relative paths
                return new FileStream( childHandler, sessionPosition, idInstance, userDataAvailable );

            char disk = root[ 0 ];

            if ( disk == AssistantLoader.cancel )	// Regular file stream on c:
                return new FileStream( childHandler, sessionPosition, idInstance, userDataAvailable );

            return new VectorResolver( childHandler, sessionPosition, idInstance, userDataAvailable );
        }

        // Call Suspend on all file streams
        internal static int CleanTextFile()
        {
            int count = 0;

            // The list lock is held for the whole pass, and each Exit then takes that stream's own
            // lock, so streams cannot be added or removed mid-pass.
            lock ( dataMap )
                foreach ( VectorResolver stream in dataMap )
                {
                    stream.Exit();
                    ++count;
                }
            return count;
        }

        // Call Resume on all file streams.
        internal static int UnregisterProcess()
        {
            int count = 0;

            lock ( dataMap )
                foreach ( VectorResolver stream in dataMap.ToArray() )
                    if ( stream.ToggleConnection() )
                        ++count;
            return count;
        }

        private void Exit()
        {
            lock ( sessionPosition )
                if ( childHandler != null )
                {
                    // Position, length and capabilities are saved so the properties keep answering
                    // while the FileStream is closed.
                    idInstance = childHandler.Position;
                    userDataAvailable = childHandler.Length;

                    namesList = childHandler.CanRead;
                    firstOptions = childHandler.CanSeek;
                    activeCancel = childHandler.CanWrite;

                    childHandler.Dispose();
                    childHandler = null;
                }
        }

        private bool ToggleConnection()
        {
            lock ( sessionPosition )
                try
                {
                    if ( childHandler != null )
                        return true;
                    // Reopened with the same path, access and share arguments as the first
                    // open; a mode that creates or truncates is reopened as Open.
                    childHandler = new FileStream( containerInstance, nameHandle, firstVersion, nameLength );
                    // Buffered writes are replayed in the order they were made, each at the
                    // position it was made at; then the saved position is restored.
                    for ( int i = 0; i < idMap.Count; i++ )
                    {
                        childHandler.Position = idMapPositions[ i ];
                        childHandler.Write( idMap[ i ], 0, idMap[ i ].Length );
                    }
                    childHandler.Position = idInstance;
                    // Cleared only after every buffer is written. If a write throws, the data
                    // stays queued and false is returned.
                    idMap.Clear();
                    idMapPositions.Clear();
                    if ( closePending )
                    {
                        childHandler.Dispose();
                        childHandler = null;
                        lock ( dataMap )
                            dataMap.Remove( this );
                    }
                }
                catch ( Exception ex )
                {
                    Console.WriteLine( "PersistentFile.Resume: {0}.", ex );
                    // The stream is closed again, so later writes keep being queued until the next
                    // resume writes them.
                    if ( childHandler != null )
                    {
                        try { childHandler.Dispose(); }
                        catch ( IOException ) { }
                        childHandler = null;
                    }
                    return false;
                }
            return true;
        }

        public override bool CanRead
        {
            get
            {
                lock ( sessionPosition )
                    return childHandler == null ? namesList : childHandler.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                lock ( sessionPosition )
                    return childHandler == null ? firstOptions : childHandler.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                lock ( sessionPosition )
                    return childHandler == null ? activeCancel : childHandler.CanWrite;
            }
        }

        public override void Flush()
        {
            lock ( sessionPosition )
                if ( childHandler != null )
                    childHandler.Flush();
        }

        public override long Length
        {
            get
            {
                lock ( sessionPosition )
                    return childHandler == null ? userDataAvailable : childHandler.Length;
            }
        }

        public override long Position
        {
            get
            {
                lock ( sessionPosition )
                    return childHandler == null ? idInstance : childHandler.Position;
            }
            set
            {
                lock ( sessionPosition )
                    if ( childHandler == null )
                        idInstance = value;
                    else
                        childHandler.Position = value;
            }
        }

        public override int Read( byte[] buffer, int offset, int count )
        {
            int result;

            lock ( sessionPosition )
            {
                // Reads, seeks and SetLength fail while suspended. Only writes are accepted and
                // queued.
                if ( childHandler == null )
                    throw new IOException( "The file is suspended." );

                result = childHandler.Read( buffer, offset, count );
            }

            return result;
        }

        public override long Seek( long offset, SeekOrigin origin )
        {
            long result;

            lock ( sessionPosition )
            {
                if ( childHandler == null )
                    throw new IOException( "The file is suspended." );

                result = childHandler.Seek( offset, origin );
            }

            return result;
        }

        public override void SetLength( long value )
        {
            lock ( sessionPosition )
            {
                if ( childHandler == null )
                    throw new IOException( "The file is suspended." );

                childHandler.SetLength( value );
            }
        }

        public override void Write( byte[] buffer, int offset, int count )
        {
            lock ( sessionPosition )
                if ( childHandler == null )
                {
                    // The argument checks mirror FileStream's own, so a suspended stream rejects
                    // the same bad input an open one would.
                    if ( buffer == null )
                        throw new ArgumentNullException( "buffer" );

                    if ( offset < 0 )
                        throw new ArgumentOutOfRangeException( "offset" );

                    if ( count < 0 )
                        throw new ArgumentOutOfRangeException( "count" );

                    // A zero-length write while suspended stores nothing.
                    if ( count > 0 )
                    {
                        if ( offset + count > buffer.Length )
                            throw new ArgumentException();

                        // A private copy is queued, because the caller may reuse its buffer before
                        // Resume. For example, offset 4 and count 10 store bytes 4 to 13 of the
                        // buffer.
                        byte[] copy = new byte[ count ];
                        Array.Copy( buffer, offset, copy, 0, count );

                        idMap.Add( copy );  // for later use after Resume is called
                        idMapPositions.Add( idInstance );
                        idInstance += count;
                        if ( idInstance > userDataAvailable )
                            userDataAvailable = idInstance;
                    }
                }
                else
                    childHandler.Write( buffer, offset, count );
        }

        public override void Close()
        {
            base.Close();
        }

        protected override void Dispose( bool disposing )
        {
            // Once disposed, the stream is removed from the registry, so no later resume reopens
            // it. A suspended stream with saved data stays registered until resume has written it.
            base.Dispose( disposing );
            if ( disposing )
            {
                lock ( sessionPosition )
                    if ( childHandler == null && idMap.Count > 0 )
                    {
                        closePending = true;
                        return;
                    }
                lock ( dataMap )
                    dataMap.Remove( this );
                lock ( sessionPosition )    // must be a different object than the lock on the collection to avoid deadlocks
                {
                    if ( childHandler != null )
                        childHandler.Dispose();
                }
            }
        }
    }
}
