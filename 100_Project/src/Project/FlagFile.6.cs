using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.Severity;

namespace Project {
    /// <summary>
    /// Operates a flag file to aid in detecting if another
    /// instance of the platform might be running.
    /// </summary>
    class FlagFile {
        /// <summary>
        /// Trace source ~ change to error to hide debugging.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource( "FlagFile",SourceLevels.Warning,true,false );
        /// <summary>
        /// Locker.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// The buffer size is passed only because the FileStream overload that takes FileOptions
        /// requires one.
        /// </summary>
        private const int BufferSize = 8192;

        /// <summary>
        /// Checks any conflicting flag files then Sets this instance of the platform as the
        /// operator of the flag file.
        /// Throws <see cref="PRIRORA.TalbeVik.FileSystem.FileOpException"/> if another instance of the
        /// platform might be running.
        /// </summary>
        public void SetFlagFile(string flagFilePath) {
            try {
                lock ( locker ) {
                    // Open/create flag file
                    using ( FileStream fileStream = new FileStream( flagFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, BufferSize, FileOptions.None ) ) {
                        // Get our PID
                        int ownPid = Process.GetCurrentProcess().Id;

                        // Read the PID from the flag file
                        byte[] pidBuffer = new byte[4];
                        fileStream.Seek( 0,SeekOrigin.Begin );
                        // Fewer than 4 bytes, as with a newly created file, means there is no
                        // previous owner to check.
                        int bytesRead = fileStream.Read( pidBuffer,0,4 );

                        // Set our PID to the flag file
                        fileStream.Seek( 0,SeekOrigin.Begin );
                        // Our PID is written before the old one is checked. A live owner's id is
                        // written back before the conflict is thrown. BitConverter uses the
                        // machine's byte order, so the file is only read back meaningfully on the
                        // same architecture.
                        fileStream.Write( BitConverter.GetBytes( ownPid ),0,4 );
                        trace.TraceEvent( TraceEventType.Information,0,"Setting flag file {0} with PID {1}",flagFilePath,ownPid );
                        if ( bytesRead == 4 ) {
                            // Previous content, check for conflicting PID
                            int readPid = BitConverter.ToInt32( pidBuffer,0 );
                            if ( readPid != ownPid ) {
                                // There is a conflicting PID
                                if ( IsProcessRunning( readPid ) ) {
                                    // An instance of the platform with this PID is still running
                                    fileStream.Seek( 0,SeekOrigin.Begin );
                                    fileStream.Write( pidBuffer,0,4 );
                                    Process conflictingProcess = Process.GetProcessById( readPid );
                                    trace.TraceEvent( TraceEventType.Error,0,"SetFlagfile: flag file {0} conflicting PID detected! '{1}-{2}'",flagFilePath,conflictingProcess.ProcessName,readPid );
                                    throw new FileOpException( "Conflicting PID access to showfile system" );
                                }
                                else {
                                    // The process is not running, the PID is stale and not conflicting
                                    trace.TraceEvent( TraceEventType.Information,0,"SetFlagfile: flag file {0} conflicting PID {1} is stale",flagFilePath,readPid );
                                }
                            }
                            else {
                                trace.TraceEvent( TraceEventType.Verbose,0,"SetFlagfile: flag file {0} pid matches this process",flagFilePath );
                            }
                        }
                    }
                }
            }
            catch ( FileOpException ) {
                // Only a conflict reaches the caller. Any other failure, such as access denied, is
                // logged and ignored, so the caller carries on.
                throw;
            }
            catch ( Exception ex ) {
                trace.TraceEvent( TraceEventType.Error,0,"SetFlagfile {0} exception {1}",flagFilePath,ex );
            }
        }

        /// <summary>
        /// Removes the flag file if this instance of the platform is the operator.
        /// </summary>
        public void DeleteFlagFile(string flagFilePath) {
            try {
                lock ( locker ) {
                    // If the file doesn't exist no worries.
                    if ( !File.Exists( flagFilePath ) ) {
                        return;
                    }
                    // Open the flag file and read the stored PID
                    using ( FileStream fileStream = new FileStream( flagFilePath, FileMode.Open, FileAccess.Read, FileShare.None, BufferSize, FileOptions.None ) ) {
                        int ownPid = Process.GetCurrentProcess().Id;
                        byte[] pidBuffer = new byte[4];
                        fileStream.Seek( 0,SeekOrigin.Begin );
                        int bytesRead = fileStream.Read( pidBuffer,0,4 );
                        if ( bytesRead == 4 ) {
                            // Check the PID
                            int readPid = BitConverter.ToInt32( pidBuffer,0 );
                            // A different PID belonging to a running process is reported as a
                            // conflict. A stale one is ignored.
                            if ( readPid != ownPid ) {
                                if ( IsProcessRunning( readPid ) ) {
                                    // An instance of the platform with this PID is still running
                                    Process conflictingProcess = Process.GetProcessById( readPid );
                                    trace.TraceEvent( TraceEventType.Error,0,"DeleteFlagfile: flag file {0} conflicting PID detected! '{1}-{2}'",flagFilePath,conflictingProcess.ProcessName,readPid );
                                    throw new FileOpException( "Conflicting PID access to showfile system" );
                                }
                                else {
                                    // The process is not running
                                    trace.TraceEvent( TraceEventType.Information,0,"DeleteFlagfile: flag file {0} conflicting PID {1} is stale",flagFilePath,readPid );
                                }
                            }
                            else {
                                trace.TraceEvent( TraceEventType.Verbose,0,"DeleteFlagfile: flag file {0} pid matches this process",flagFilePath );
                            }
                        }
                    }
                    // Deleted only when no live owner was found above.
                    File.Delete( flagFilePath );
                }
            }
            catch ( FileOpException ) {
                // As in SetFlagFile, only a conflict is passed on. Other errors are logged.
                throw;
            }
            catch ( Exception ex ) {
                trace.TraceEvent( TraceEventType.Error,0,"DeleteFlagfile exception {0}",ex );
            }
        }

        /// <summary>
        /// Checks if there's a process with this <paramref name="pid"/>.
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private bool IsProcessRunning( int pid ) {
            // True if any process has this id
            return Process.GetProcesses().Any( (p) => p.Id == pid );
        }

    }
}
