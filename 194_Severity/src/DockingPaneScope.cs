using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ICSharpCode.SharpZipLib.Zip;

using API = PRIRORA.CmdInterp;

namespace PRIRORA.Severity
{
    /// <summary>
    /// A click-through singleton to manage and configure all trace sources in a project
    /// </summary>
    /// <remarks>
    /// When instantiated this singleton will open a command API using the class name "TRACE" and 
    /// exposes functions to set trace levels on a named trace and list the available trace names.
    /// The alias for these functions is as follows:
    /// trace show [name] - list all available traces, if name is specified then only list in and listeners for 
    ///                     traces with name as a substring
    /// trace level       - display the available trace levels
    /// trace set <name> <level> [t/f]
    ///                   - set the level indicated on the trace matching name. Optionally set true to add
    ///                     a console trace listener also. Default is true if not specified.
    /// trace setName <name> <level> [t/f]
    ///                   - set the level indicated on all trace matching name. Optionally set true to add
    ///                     a console trace listener also. Default is true if not specified.
    /// trace setAll <level> [t/f]
    ///                   - set the level indicated on all traces. Optionally set true to add
    ///                     a console trace listener also. Default is true if not specified.
    /// trace setCon <level>
    ///                   - set the console trace listener itself to the specified level.
    /// trace showCon     - show the console trace listener level
    /// trace listen <name>
    ///                   - adds the console trace listener to the named trace.
    /// trace unlisten    - remove the console trace listener from all traces.
    ///          [name]   - optionally remove the console trace listener from the named trace.
    /// trace beginnew    - close the current log file and begin a new one.
    /// </remarks>
    public class SeveritySetter : Singleton< SeveritySetter >
    {
        #region Private Data

        private const long SmallMaxZipSize = 134217728L;
        private const long LargeMaxZipSize = 1073741824L;

        private new readonly SeverityTraceSource              m_traceSource = new SeverityTraceSource("SeveritySetter", false);
        private readonly Dictionary<string, TraceSource> m_traces;
        private          VectorEditor                    m_traceLogFile;
        private          PRIRORA.TermMan.MultiWriter     m_traceConfig;
        private          MemoryStream                    m_traceLogStream;
        private          MemoryLogTraceListener           m_earlyListener;
        private          ConsoleTraceListener            m_consoleListener;
        private          bool                            m_earlyLogging = true;
        private          object                          m_lock = new object();
        private readonly object                          m_lockLogs = new object();

        /// <summary>
        /// The name holds the log name, the start time to the second, a component tag and "_Cont"
        /// for a continuation, so files from one run sort together. The registered limit is 4194304
        /// bytes (4 MiB); reaching it calls OnLogFileLimit, which rolls over to a new file.
        /// </summary>
        private static VectorEditor CreateLogFile( bool continuation )
        {
            string l_filePath = Path.Combine( CurrentLogFileDir, String.Format( "{0}_{1}_{2}{3}.log", SeveritySetter.LogName, DateTime.Now.ToString( "yyyy_MM_dd_HH_mm_ss" ), ProcessUtil.BuildType, continuation ? "_Cont" : "" ) );
            var l_logFile = new VectorEditor( l_filePath );
            Singleton<DatabaseDictionary>.Instance.ReduceResource( l_filePath, 4194304L, OnLogFileLimit );

            return l_logFile;
        }
        
        /// <summary>
        /// Stop monitoring the given log file, then flush and close it
        /// </summary>
        private static void CloseLogFile(VectorEditor logFile)
        {
            if ( logFile == null )
	            return;

            var l_logFilePath = logFile.FilePath;
            // The file is removed from size monitoring before it is closed, so closing cannot
            // raise the size-limit rollover.
            Singleton<DatabaseDictionary>.Instance.TestEmulator(l_logFilePath);

            logFile.Flush();
            logFile.Close();
        }
        
        
        /// <summary>
        /// Static because it is passed as the size-limit callback, so it reaches the live instance
        /// through the singleton.
        /// </summary>
        private static void OnLogFileLimit(object sender, EventArgs e)
        {
            Singleton<SeveritySetter>.Instance.BeginNewLogFile();
        }
        /// <summary>
        /// Begins a new log file, for a log drive that may have changed (e.g. been reformatted)
        /// while the system was suspended.
        /// </summary>
        public void ResetLog()
        {
            BeginNewLogFile();
        }

        private void BeginNewLogFile()
        {
            try
            {
                // Create new file first, so we know the name of the new file, then change file
                VectorEditor l_oldLog;
                lock ( m_lock )
                {
	                l_oldLog = m_traceLogFile;
	                if ( l_oldLog == null )
	                    return;
	                VectorEditor l_newLog = CreateLogFile( true );
                    // Each file names the other, so a reader can follow the chain of continuation
                    // files in either direction.
                    l_newLog.WriteLine( string.Format( "Transferred logging from file '{0}'", l_oldLog.FilePath ) );
	                m_traceConfig.ReplaceWriter(l_oldLog.Writer, l_newLog.Writer);  // take over listeners
	                l_oldLog.WriteLine( string.Format( "Transferring logging to file '{0}'", l_newLog.FilePath ) );
	                m_traceLogFile = l_newLog;
                }
                // A null old log has already returned inside the lock, before any new file was
                // created, so this guard always passes here.
                if ( l_oldLog != null )
                {
	                // The path is captured before CloseLogFile runs so the task still has it once
	                // the writer is closed.
	                String l_path = string.Copy( l_oldLog.FilePath );
	                Task.Run( () =>
	                {
		                try
		                {
			                ThreadManager.AddAndSetDebugName("BeginNewLogFile");
			                CloseLogFile( l_oldLog );
			                // Waits up to 5000 ms for the closed file to be released before
			                // zipping it; if the file stays in use, it is left unzipped and a
			                // warning is traced.
			                if ( ServerConverter.FormatAction( l_path, 5000 ) )
			                {
                                ArchiveFile(l_path);
			                }
			                else
			                {
				                this.m_traceSource.TraceEvent(TraceEventType.Warning, 0, string.Format( "Could not archive file '{0}' as the file is still in use.", l_path ) );
			                }
		                }
		                catch (System.Exception e)
		                {
			                this.m_traceSource.TraceEvent(TraceEventType.Error, 0, "Could not archive file with: {0}", e);
		                }
		                finally
		                {
			                // Runs on every exit path of the task, so it is paired with the
			                // call made at the start of the task.
			                ThreadManager.ClearDebugName();
		                }
                    } );
                }
            }
            catch (Exception e)
            {
                this.m_traceSource.TraceEvent(TraceEventType.Error, 0, "BeginNewLogFile failed with: {0}", e);
            }
        }
        
        /// <summary>
        /// Archive and trim logs
        /// </summary>
        public void ArchiveLogs()
        {
            try
            {
                // The name is system-wide, so only one process archives at a time; WaitOne(0)
                // never blocks, so a second caller skips archiving rather than waiting behind the
                // first.
                using (var mutex = new Mutex(false, "PrivoLin Archive Logs"))
                {
                    var mutexAcquired = false;
                    try
                    {
                        try
                        {
                            mutexAcquired = mutex.WaitOne(0);
                        }
                        catch (AbandonedMutexException)
                        {
                            mutexAcquired = true;
                        }

                        if (mutexAcquired)
                        {
                            this.ArchiveLogFiles();
                            this.ArchiveMiniDumps();
                        }
                    }
                    finally
                    {
                        // ReleaseMutex throws if this thread does not own the mutex, so it is only
                        // called when the wait succeeded.
                        if (mutexAcquired)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.m_traceSource.TraceEvent(TraceEventType.Error, 0, "ArchiveLogs failed with: {0}", e);
            }
        }

        /// <summary>
        /// Archive all non-active log files and any empty run folders
        /// </summary>
        private void ArchiveLogFiles()
        {
            var l_logDir = new DirectoryInfo(CurrentLogFileDir);

            foreach (var l_conf in ProcessUtil.BuildTypes)
            {
                var l_logFiles = l_logDir.EnumerateFiles( String.Format( "*{0}.log", l_conf ) ).ToList();
                l_logFiles.AddRange( l_logDir.EnumerateFiles( String.Format( "*{0}_Cont.log", l_conf ) ) );
                l_logFiles.AddRange(l_logDir.EnumerateFiles(String.Format("*{0}.zip", l_conf)));
                l_logFiles.AddRange(l_logDir.EnumerateFiles(String.Format("*{0}_Cont.zip", l_conf)));
                // For the syslogger, archive all SyslogMessages* files regardless of config
                if (l_logFiles.Any())
                {
                    l_logFiles.AddRange(l_logDir.EnumerateFiles("SyslogMessages_*.log"));
                    l_logFiles.AddRange(l_logDir.EnumerateFiles("SyslogMessages_*.zip"));
                }

                if ( l_logFiles.Any() )
                {
                    // The list is sorted by creation time, and the oldest file not in use names the
                    // run folder, so a file left in place does not give a later pass the same name.
                    l_logFiles.Sort( delegate( FileInfo info, FileInfo fileInfo ) {
                        if ( info.CreationTime < fileInfo.CreationTime )
                            return -1;
                        if ( info.CreationTime > fileInfo.CreationTime )
                            return 1;
                        return 0;
                    } );
                    var l_oldestFree = l_logFiles.FirstOrDefault( info => !ServerConverter.ConnectStream( info.FullName ) ) ?? l_logFiles[ 0 ];
                    var l_oldestLogDate = l_oldestFree.CreationTime;
                    var l_runDir = Directory.CreateDirectory( Path.Combine( BaseLogFileDir, String.Format( "Run_{0}_{1}", l_oldestLogDate.ToString( "yyyy_MM_dd_HH_mm_ss" ), l_conf ) ) );
                    bool l_archived = false;
                    foreach ( var l_logFile in l_logFiles )
                    {
                        try
                        {
                            // Files reported as in use are skipped and stay in place for a later
                            // pass, so the active log is never moved.
                            if (!ServerConverter.ConnectStream(l_logFile.FullName))
                            {
                                l_logFile.MoveTo(Path.Combine(l_runDir.FullName, l_logFile.Name));
                                l_archived = true;
                            }
                            else
                            {
                                this.m_traceSource.TraceEvent(TraceEventType.Warning, 0,
                                    "Not archiving log file {0}. File is in use.", l_logFile.FullName);
                            }
                        }
                        catch (Exception archiveException)
                        {
                            this.m_traceSource.TraceEvent(TraceEventType.Error, 0, 
	                             "Cannot archive log file {0} with: {1}", l_logFile.FullName, archiveException);
                        }
                    }
                    // Zipping and trimming run on a worker task; TrimZips runs as a continuation
                    // whether ArchiveDirectory succeeds or fails.
                    if (l_archived)
                    {
                        Task.Run(() =>
                        {
							ArchiveDirectory(l_runDir);
                        }).ContinueWith(TrimZips);
                    }
                    else
                    {
                        try
                        {
                            // The folder is deleted when nothing was moved into it, so no empty
                            // run folders are left; Delete without recursion fails if something is
                            // still inside.
                            l_runDir.Delete();
                        }
                        catch (Exception removeException)
                        {
                            this.m_traceSource.TraceEvent(TraceEventType.Error, 0,
                                "Cannot delete empty directory with: {0}", removeException);
                        }

                    }
                }
            }
        }
        
        /// <summary>
        /// Archive all mini-dump files
        /// </summary>
        private void ArchiveMiniDumps()
        {
            var l_rootDir = new DirectoryInfo( CurrentLogFileDir );
            var l_dumpFiles = l_rootDir.EnumerateFiles( "*.dmp" ).ToList();
            if ( l_dumpFiles.Any() )
            {
	            l_dumpFiles.Sort( delegate( FileInfo info, FileInfo fileInfo ) {
		            if ( info.CreationTime < fileInfo.CreationTime )
			           return -1;
		            if ( info.CreationTime > fileInfo.CreationTime )
			            return 1;
		            return 0;
	            } );
	            var l_oldestLogDate = l_dumpFiles[ 0 ].CreationTime;
	            // Dumps share one folder named after the oldest dump, independent of config, so
	            // dumps from several configs go together.
	            var l_runDir = Directory.CreateDirectory( Path.Combine( BaseLogFileDir, String.Format( "MiniDumps_{0}", l_oldestLogDate.ToString( "yyyy_MM_dd_HH_mm_ss" ) ) ) );
	            bool l_archived = false;
	            foreach ( var l_dumpFile in l_dumpFiles )
	            {
		            try
		            {
                        if (!ServerConverter.ConnectStream(l_dumpFile.FullName))
                        {
                            l_dumpFile.MoveTo(Path.Combine(l_runDir.FullName, l_dumpFile.Name));
                            l_archived = true;
                        }
                        else
                        {
                            this.m_traceSource.TraceEvent(TraceEventType.Warning, 0,
                                "Not archiving mini-dump file {0}. File is in use.", l_dumpFile.FullName);
                        }
                    }
		            catch (Exception archiveException)
		            {
			            this.m_traceSource.TraceEvent(TraceEventType.Error, 0, 
				            "Cannot archive mini-dump file {0} with: {1}", l_dumpFile.FullName, archiveException);
		            }
	            }
	            if (l_archived)
	            {
		            Task.Run(() =>
		            {
			            ArchiveDirectory(l_runDir);
		            } ).ContinueWith(TrimZips);
	            }
	            else
	            {
		            try
		            {
			            l_runDir.Delete();
		            }
		            catch (Exception removeException)
		            {
			            this.m_traceSource.TraceEvent(TraceEventType.Error, 0, 
				            "Cannot delete empty directory with: {0}", removeException);
		            }
	            }
            }
        }

        /// <summary>
        /// Zip given file
        /// </summary>
        private void ArchiveFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
                return;
            var l_dirPath = Path.GetDirectoryName(filePath);
            // The zip is written beside the log with the extension swapped, e.g. "x_Cont.log"
            // becomes "x_Cont.zip"; the file name is passed as the FastZip file filter and
            // recursion is off.
            var l_zipPath = Path.ChangeExtension(filePath, "zip");
            var l_fileName = Path.GetFileName(filePath);

            var l_fastZip = new FastZip();
			l_fastZip.CreateZip( l_zipPath, l_dirPath, false, l_fileName );
			// The source is deleted only after CreateZip returns, so a failed zip leaves the log
			// in place.
			File.Delete( filePath );
		}
		
		/// <summary>
		/// Zip all files in folder and then delete contents
		/// </summary>
		private void ArchiveDirectory(DirectoryInfo directory)
		{
			try
			{
                ThreadManager.AddAndSetDebugName("ArchiveDirectory");
                var l_dirPath = directory.FullName;
				// The zip is written beside the folder, e.g. "Run_A" becomes "Run_A.zip", and the
				// folder is then deleted recursively.
				var l_zipPath = Path.ChangeExtension( l_dirPath, "zip" );
				var l_fastZip = new FastZip();
				l_fastZip.CreateZip( l_zipPath, l_dirPath, true, null );

				directory.Delete(true);
			}
			catch (Exception e)
			{
                this.m_traceSource.TraceEvent(TraceEventType.Error, 0, "ArchiveDirectory failed with: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
		}

        /// <summary>
        /// Trim all archived zip files to remain below maximum size and then trim empty archive folders
        /// </summary>
        private void TrimZips( Task task ) {
            // Deletes the oldest zips first until the total is at or under the limit, counted over
            // all zips under the archive root including nested folders.
            try
            {
                ThreadManager.AddAndSetDebugName("TrimZips");
                
                var l_confDir = new DirectoryInfo(BaseLogFileDir);
	            var l_zipFiles = l_confDir.EnumerateFiles( "*.zip", SearchOption.AllDirectories ).ToList();
	            l_zipFiles.Sort( ( info, fileInfo ) => { return ( ( info.CreationTime < fileInfo.CreationTime ) ? -1 : ( ( info.CreationTime > fileInfo.CreationTime ) ? 1 : 0 ) ); } );
	            // The limit is 1073741824 bytes (1 GiB) or 134217728 bytes (128 MiB), depending on
	            // ProcessUtil.IsOnAConsole.
	            var l_maxSize = ( ProcessUtil.IsOnAConsole ? LargeMaxZipSize : SmallMaxZipSize );
                var l_confSize = TemplateAttribute.ProcessVector(l_zipFiles.Sum(info => info.Length));
                if ( l_confSize > l_maxSize )
                {
                    this.m_traceSource.TraceEvent( TraceEventType.Warning, 0, "Zip files have exceeded maximum size ({0} B vs {1} B). Trimming zips.", l_confSize, l_maxSize );
                }
	            var l_deleted = 0;
	            var l_removed = 0;
	            // The count bound stops the loop once every zip has been tried, even if the total
	            // is still over the limit.
	            while ( l_confSize > l_maxSize && l_deleted < l_zipFiles.Count )
	            {
                    var l_len = TemplateAttribute.ProcessVector(l_zipFiles[l_deleted].Length);
                    try
                    {
                        l_zipFiles[l_deleted].Delete();
                        // The size is subtracted only when the delete succeeded, so a locked file
                        // leaves the total as it is and the next zip is tried.
                        l_confSize -= l_len;
                        ++l_removed;
                    }
                    catch (Exception deleteException)
                    {
                        this.m_traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0} with: {1}.", l_zipFiles[l_deleted].FullName, deleteException);
                    }
		            ++l_deleted;
	            }
	            if ( l_removed > 0 )
	            {
		            this.m_traceSource.TraceEvent( TraceEventType.Information, 0, "Deleted {0} zip files. Size is now {1} B.", l_removed, l_confSize );
	            }
	            TrimDirectories( l_confDir );
            }
            catch (Exception e)
            {
	            this.m_traceSource.TraceEvent( TraceEventType.Error, 0, "TrimZips failed with: {0}.", e );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        
        /// <summary>
        /// Child folders are trimmed first, so a folder whose only contents were empty folders is
        /// also removed in the same pass.
        /// </summary>
        void TrimDirectories(DirectoryInfo directory)
        {
            foreach(var l_subDir in directory.EnumerateDirectories())
            {
	            try
	            {
		            // Recurse
		            TrimDirectories( l_subDir );
                    // Now trim this directory
                    if ( !l_subDir.EnumerateFileSystemInfos().Any() )
                    {
                        this.m_traceSource.TraceEvent(TraceEventType.Information, 0, "Deleting empty directory {0}", l_subDir.FullName);
                        l_subDir.Delete();
                        // Ensure deletion has finished before moving on
                        int l_retries = 5;
                        while ( l_subDir.Exists && l_retries-- > 0 )
                        {
                            l_subDir.Refresh();
                            Thread.Sleep( 10 );
                        }
                    }
                }
	            catch (Exception e)
	            {
		            this.m_traceSource.TraceEvent( TraceEventType.Error, 0, "Could not trim directory {0} with: {1}", l_subDir.FullName, e );
	            }
            }
        }
        
                    
        #endregion

        #region Public Interface

        /// <summary>
        /// Construction
        /// </summary>
        public SeveritySetter()
        {
            // Open a command tree called "TRACE" to allow /X control of tracing. This will be hooked up
            // if and when the command API becomes available.

            // For early tracing that comes before a tracing configuration file is read in or created.
            m_earlyListener = new MemoryLogTraceListener( m_traceLogStream = new MemoryStream() );

            m_traces = new Dictionary<string, TraceSource>();

            var l_traceTree = new API.CmdLevel( "TRACE", "Control tracing from various subsystems." );
            l_traceTree.AddCmd( new API.Cmd( "SHow", "[name] [t/f] Show level of traces [containing name] [and list listeners - defaults to false].",
                this.ShowTraces,
                new API.Argument[] {
                    new API.OptionalArgument( "ShowFilter", "Only traces containing the provided name will be displayed.", new object[0] ),
                    new API.OptionalArgument( "ListListeners", "Whether to list the listeners also.", new object[0] ) } ) );
            l_traceTree.AddCmd( new API.Cmd( "SHowLevels", "Show the available trace levels.", ShowLevels ) );
            l_traceTree.AddCmd( new API.Cmd( "SET", "<trace> <level> [t/f] Set <trace> to <level> [and add console trace listener - defaults to true].", SetTrace ) );
            l_traceTree.AddCmd( new API.Cmd( "SETName", "<name> <level> [t/f] Set all traces which contain <name> to <level> [and add console trace listener - defaults to true].", SetTracesByName ) );
            l_traceTree.AddCmd( new API.Cmd( "SETAll", "<level> [t/f] Set all traces to <level> [and add console trace listener - defaults to true].", SetAllTraces ) );
            l_traceTree.AddCmd( new API.Cmd( "SETCon", "<level> Set the console trace listener itself to <level>.", SetConsoleLevel ) );
            l_traceTree.AddCmd( new API.Cmd( "SHowCon", "Show level of the console trace listener itself.", this.ShowConsoleLevel ) );
            l_traceTree.AddCmd( new API.Cmd( "Listen", "<trace> Add console trace listener to <trace>.", ListenTrace ) );
            l_traceTree.AddCmd( new API.Cmd( "UNListen", "[trace] Remove console trace listener [from specified trace only].", UnlistenTrace ) );
            l_traceTree.AddCmd( new API.Cmd( "BEGinnew", "Close the current log file and begin a new one.", BeginNewLogFile ) );

            Singleton<API.Interp>.Instance.AddCmd( l_traceTree );
        }

        private static String s_logName = ProcessUtil.ExecutableName;

        private static String s_baseLogFileDir;

        private static String s_currentLogFileDir;

        private static String BaseLogFileDir => s_baseLogFileDir ?? SystemFilePaths.BaseLogFileDir;

        private static String CurrentLogFileDir => s_currentLogFileDir ?? SystemFilePaths.CurrentLogFileDir;

        public static String LogName
        {
            get
            {
                return s_logName;
            }
            set
            {
                s_logName = value;
            }
        }

        private ConsoleTraceListener ConsoleListener
        {
            get
            {
                return m_consoleListener;
            }
            set
            {
                m_consoleListener = value;
            }
        }

        /// <summary>
        /// Call once tracing file/directory is known
        /// </summary>
        /// <param name="baseLogFileDir">Directory of the archived logs</param>
        /// <param name="currentLogFileDir">Directory of the logs of this run</param>
        /// <param name="runName">Name to distinguish between runs</param>
        public void EarlyInit( string baseLogFileDir, string currentLogFileDir, string runName = null)
        {
            s_baseLogFileDir = baseLogFileDir;
            s_currentLogFileDir = currentLogFileDir;
            // A null runName adds nothing, so LogName falls back to the base name.
            LogName = ProcessUtil.ExecutableName + runName;
            // Ensure directory exists
            if ( !Directory.Exists( CurrentLogFileDir ) )
            {
                try
                {
                    Directory.CreateDirectory( CurrentLogFileDir );
                }
                catch ( Exception e )
                {
                    Console.WriteLine( "SeveritySetter() could not create log directory with: {0}", e );
                }
            }
        }

        /// <summary>
        /// Use the given trace configuration, open the log file and move tracing
        /// from the early listener to the console listener.
        /// </summary>
        /// <param name="traceConfig">Trace configuration</param>
        public void LateInit(PRIRORA.TermMan.MultiWriter traceConfig)
        {
            // The log file is created under m_lock, the same lock that guards rollover, and
            // listeners are swapped under m_lockLogs, the lock that guards the trace table.
            m_traceConfig = traceConfig;
            lock ( m_lock )
            {
                m_traceLogFile = CreateLogFile( false );
                m_traceConfig.AddWriter(m_traceLogFile.Writer);
            }
            lock ( m_lockLogs )
            {
                AttachConsoleListener();
                RegisterOwnTrace();
            }
        }

        /// <summary>
        /// Register a trace source and attach the current listeners to it
        /// </summary>
        /// <param name="traceSource">TraceSource scope for the current class library (DLL) or entry EXE</param>
        public bool Add( TraceSource traceSource )
        {
            PriroraAssert.Assert(traceSource != null);

            // When ProcessUtil.ClearPage is set, nothing is registered and the method returns
            // false.
            if ( ProcessUtil.IsInDesignMode )
	            return false;
        	
            bool l_added = false;
            try
            {
				lock ( m_lockLogs )
				{
				    // Dictionary.Add throws on a duplicate name; the catch turns that into a
				    // traced error and a false return.
				    m_traces.Add( traceSource.Name, traceSource );
                    if ( m_consoleListener != null )
                    {
                        traceSource.Listeners.Add( m_consoleListener );
                    }
			        // Early logging stays on only until AttachConsoleListener runs, so later
			        // sources never get the in-memory listener.
			        if ( m_earlyLogging && m_earlyListener != null )
			        {
				        traceSource.Listeners.Add( m_earlyListener );
			        }
				    l_added = true;
                }
            }
            catch ( Exception e )
            {
	            this.m_traceSource.TraceEvent(TraceEventType.Error, 0, "Could not add trace {0} with exception {1}", traceSource.Name, e);
            }
            return l_added;
        }

        /// <summary>
        /// Unregister a trace source and clear its listeners
        /// </summary>
        /// <param name="traceSource">TraceSource scope for the current class library (DLL) or entry EXE</param>
        public bool Remove( TraceSource traceSource )
        {
            PriroraAssert.Assert(traceSource != null);

            bool l_removed = false;
            try
            {
	            lock ( m_lockLogs )
	            {
		            l_removed = m_traces.Remove( traceSource.Name );
                    // All listeners are cleared, not only those added here, so this also detaches
                    // listeners the caller attached.
                    traceSource.Listeners.Clear();
	            }
            }
            catch ( Exception e )
            {
	            this.m_traceSource.TraceEvent(TraceEventType.Error, 0, "Could not remove trace {0} with exception {1}", traceSource.Name, e);
            }
            return l_removed;
        }
        
        /// <summary>
        /// Registers this class's own trace
        /// </summary>
        private void RegisterOwnTrace() { Add(m_traceSource); }
        
        /// <summary>
        /// Set the console trace listener on all traces and remove the early trace listener
        /// </summary>
        private void AttachConsoleListener()
        {
            lock (m_lockLogs)
            {
                // Move early listener to console listener
	            this.m_earlyLogging = false;
                this.m_consoleListener = new ConsoleLogTraceListener { Name = "Severity" };
                foreach ( var l_trace in this.m_traces )
                {
	                l_trace.Value.Listeners.Add( this.m_consoleListener );
					if ( m_earlyListener != null )
					{
						l_trace.Value.Listeners.Remove( m_earlyListener );
					}
                }
            }
        }
        
        /// <summary>
        /// Write the trace gathered before configuration to the console listener and stop early tracing
        /// </summary>
        public void PrintPartition()
        {
            try
            {
                string l_earlyContents = null;

                lock ( m_lockLogs )
                {
                    // Extract data and close streams
                    if ( m_traceLogStream != null )
                    {
                        l_earlyContents = Encoding.UTF8.GetString( m_traceLogStream.ToArray() );
                    }
                    // The stream is dropped after reading, so the early trace is written only
                    // once; a second call writes nothing.
                    m_earlyListener = null;
                    m_traceLogStream = null;
                }

                if ( l_earlyContents != null )
                {
                    // This assumes AttachConsoleListener has run; otherwise ConsoleListener is
                    // null and the exception is only traced.
                    ConsoleListener.Write( l_earlyContents );
                }   
            }
            catch ( Exception e )
            {
                this.m_traceSource.TraceEvent( TraceEventType.Error, 0, "Error dumping early trace info was {0}", e );
            }
        }
        
        #endregion

        #region Trace Command Responses

        private static bool ParseLevel(string text, out SourceLevels level)
        {
            // Only the first three characters are matched, so "WARNING" and "WAR" both give
            // Warning; callers pass uppercase text.
            if (text.Length > 3)
                text = text.Substring(0, 3);
            var l_parsedOk = true;
            level = SourceLevels.Off;
            switch (text)
            {
                case "ACT":
                    level = SourceLevels.ActivityTracing;
                    break;
                case "ALL":
                    level = SourceLevels.All;
                    break;
                case "CRI":
                    level = SourceLevels.Critical;
                    break;
                case "ERR":
                    level = SourceLevels.Error;
                    break;
                case "INF":
                    level = SourceLevels.Information;
                    break;
                case "OFF":
                    level = SourceLevels.Off;
                    break;
                case "VER":
                    level = SourceLevels.Verbose;
                    break;
                case "WAR":
                    level = SourceLevels.Warning;
                    break;
                default:
                    Console.WriteLine("Unrecognised trace level.");
                    ShowLevels();
                    l_parsedOk = false;
                    break;
            }
            return l_parsedOk;
        }

        /// <summary>
        /// Show the currently registered trace sources
        /// </summary>
        /// <param name="parameters">Parameters collection</param>
        private void ShowTraces( API.UserArgumentValues parameters )
        {
            lock ( m_lockLogs )
            {
				var l_matchingTraces = this.m_traces.Keys.ToList();
				string l_showFilter;
				if ( parameters.GetValueForArgument( "ShowFilter", out l_showFilter ) && !String.IsNullOrEmpty( l_showFilter ) )
				{
					l_matchingTraces = l_matchingTraces.Where(name => name.ToLower().Contains(l_showFilter.ToLower())).ToList();
				}
				if ( !l_matchingTraces.Any() )
				{
					Console.WriteLine( "No traces found." );
					return;
				}
	            bool l_listeners;
	            parameters.GetBoolValueForArgument( "ListListeners", out l_listeners );
                // Pads names to the longest matching name so the level column lines up.
                var l_indent = l_matchingTraces.Select( name => name.Length ).Max();
                foreach ( var name in l_matchingTraces.OrderBy(name => name) )
                {
                    var l_trace = this.m_traces[name];
                    Console.WriteLine( "{0} Level {1} {2}", name.PadRight( l_indent ), l_trace.Switch.Level, l_trace.Listeners.Contains( this.m_consoleListener ) ? "-> To console" : "" );
                    if ( l_listeners )
                    {
                        foreach ( TraceListener l_listener in l_trace.Listeners )
                        {
                            Console.WriteLine( " {0} {1}", l_listener, l_listener.Name );
                        }
                        Console.WriteLine();
                    }
                }
            }
        }
        
        /// <summary>
        /// Show trace levels
        /// </summary>
        private static void ShowLevels()
        {
	        Console.WriteLine( "Valid levels are (in order of least to greatest verbosity):" );
            Console.WriteLine( "    OFF             - Does not allow any events through." );
            Console.WriteLine( "    CRItical        - Allows only Critical events through." );
            Console.WriteLine( "    ERRor           - Allows Critical and Error events through." );
            Console.WriteLine( "    WARning         - Allows Critical, Error, and Warning events through." );
            Console.WriteLine( "    INFormation     - Allows Critical, Error, Warning, and Information events through." );
            Console.WriteLine( "    VERbose         - Allows Critical, Error, Warning, Information, and Verbose events through." );
			Console.WriteLine( "    ALL             - Allows all events through." );
			Console.WriteLine( "The following is a special level, for tracing the state of an operation:" );
			Console.WriteLine( "    ACTivityTracing - Allows the Stop, Start, Suspend, Transfer, and Resume events through." );
        }
        
        /// <summary>
        /// Set the level of the named trace, optionally adding the console listener
        /// </summary>
        private void SetTrace()
        {
            var l_name = Singleton<API.Interp>.Instance.GetToken();
            var l_desiredName = l_name.ToLower();
            var l_level = Singleton<API.Interp>.Instance.GetToken().ToUpper();
            bool l_listen = true;
            // When no further argument is given, listening defaults to true.
            if (!Singleton<API.Interp>.Instance.EndOfLine())
                l_listen = Singleton<API.Interp>.Instance.GetBoolean();
            SourceLevels l_parsedLevel;
            if (!ParseLevel(l_level, out l_parsedLevel))
                return;
            
            lock ( m_lockLogs )
            {
	            // Names are matched exactly but ignoring case; if two names differ only in case,
	            // the first one found is used.
	            var l_trace = this.m_traces.FirstOrDefault( e => e.Key.ToLower().Equals( l_desiredName ) ).Value;
	            if ( l_trace != null )
	            {
                    // Add console listener if requested
                    if ( l_listen && !l_trace.Listeners.Contains( m_consoleListener ) )
                    {
                        l_trace.Listeners.Add( m_consoleListener );
                    }
                    l_trace.Switch.Level = l_parsedLevel;
                    Console.WriteLine( "Set {0} to {1}{2}", l_trace.Name, l_parsedLevel, l_listen ? " and added console listener" : "" );
                }
                else
                {
                    Console.WriteLine( "Trace not found" );
                }
            }
        }
        
        /// <summary>
        /// Set the level of all traces whose name contains the given text, optionally adding the console listener
        /// </summary>
        private void SetTracesByName()
        {
            var l_namePart = Singleton<API.Interp>.Instance.GetToken().ToLower();
            var l_level = Singleton<API.Interp>.Instance.GetToken().ToUpper();
            bool l_listen = true;
            if ( !Singleton<API.Interp>.Instance.EndOfLine() )
                l_listen = Singleton<API.Interp>.Instance.GetBoolean();
            SourceLevels l_parsedLevel;
            if ( !ParseLevel( l_level, out l_parsedLevel ) )
                return;

            lock ( m_lockLogs )
            {
                bool l_found = false;
                // Matches any trace whose name contains the text, ignoring case; empty text
                // matches all traces.
                foreach ( var l_trace in this.m_traces.Where( e => e.Key.ToLower().Contains( l_namePart ) ) )
                {
                    // Add console listener if requested
                    if ( l_listen && !l_trace.Value.Listeners.Contains( m_consoleListener ) )
                    {
                        l_trace.Value.Listeners.Add( m_consoleListener );
                    }
                    l_trace.Value.Switch.Level = l_parsedLevel;
                    l_found = true;
                    Console.WriteLine( "Set {0} to {1}{2}", l_trace.Value.Name, l_parsedLevel, l_listen ? " and added console listener" : "" );
                }
                if ( !l_found )
                {
                    Console.WriteLine( "No matching traces found" );
                }
            }
        }
        
        /// <summary>
        /// Set the level of all traces, optionally adding the console listener
        /// </summary>
        private void SetAllTraces()
        {
            var l_level = Singleton<API.Interp>.Instance.GetToken().ToUpper();
            bool l_listen = true;
            if ( !Singleton<API.Interp>.Instance.EndOfLine() )
                l_listen = Singleton<API.Interp>.Instance.GetBoolean();
            SourceLevels l_parsedLevel;
            if ( !ParseLevel( l_level, out l_parsedLevel ) )
                return;

            lock ( m_lockLogs )
            {
                foreach ( var l_trace in this.m_traces.Values )
                {
                    // Add console listener if requested
                    if ( l_listen && !l_trace.Listeners.Contains( m_consoleListener ) )
                    {
                        l_trace.Listeners.Add( m_consoleListener );
                    }
                    l_trace.Switch.Level = l_parsedLevel;
                }
                Console.WriteLine( "Set all traces to {0}{1}", l_parsedLevel, l_listen ? " and added console listener" : "" );
            }
        }
        
        /// <summary>
        /// Set the level on console listener
        /// </summary>
        private void SetConsoleLevel()
        {
            SourceLevels l_parsedLevel;
            if (!ParseLevel(Singleton<API.Interp>.Instance.GetToken().ToUpper(), out l_parsedLevel))
                return;
            
            // EventTypeFilter takes SourceLevels, so the console shows only events at or above the
            // chosen level.
            ConsoleListener.Filter = new EventTypeFilter( l_parsedLevel );
            Console.WriteLine( "Set console trace listener to {0}", l_parsedLevel );   
        }

        /// <summary>
        /// Show the level of the console listener
        /// </summary>
        private void ShowConsoleLevel()
        {
            if ( m_consoleListener?.Filter is EventTypeFilter consoleFilter )
            {
                Console.WriteLine( "Console trace listener Level {0}", consoleFilter.EventType );
            }
            else
            {
                Console.WriteLine( "Console trace listener not found" );
            } 
        }
        
        /// <summary>
        /// Add the console listener to the named trace
        /// </summary>
        private void ListenTrace()
        {
            var l_name = Singleton<API.Interp>.Instance.GetToken().ToLower();

            lock ( m_lockLogs )
            {
                var l_trace = m_traces.FirstOrDefault( e => e.Key.ToLower().Equals( l_name ) ).Value;
                if ( l_trace != null )
                {
                    if ( !l_trace.Listeners.Contains( m_consoleListener ) )
                    {
                        l_trace.Listeners.Add( m_consoleListener );
                    }
                    Console.WriteLine( "Added console trace listener to {0}", l_trace.Name );
                }
                else
                {
                    Console.WriteLine( "Trace not found" );
                }   
            }
        }
        
        /// <summary>
        /// Remove the console listener from all traces or from the named trace
        /// </summary>
        private void UnlistenTrace()
        {
            lock ( m_lockLogs )
            {
                // With no name argument, the listener is removed from every trace that has it.
                if ( Singleton<API.Interp>.Instance.EndOfLine() )
                {
                    foreach ( var l_traceName in this.m_traces.Keys.Where( HasConsoleListener ) )
                    {
                        m_traces[l_traceName].Listeners.Remove( m_consoleListener );
                    }
                    Console.WriteLine( "Removed console trace listener from all traces" );
                    return;
                }
                
                var l_name = Singleton<API.Interp>.Instance.GetToken().ToLower();
                var l_trace = m_traces.FirstOrDefault( e => e.Key.ToLower().Equals( l_name ) ).Value;
                if ( l_trace != null )
                {
                    if ( l_trace.Listeners.Contains( m_consoleListener ) )
                    {
                        l_trace.Listeners.Remove( m_consoleListener );
                    }
                    Console.WriteLine( string.Format( "Removed console trace listener from {0}", l_trace.Name ) );
                }
                else
                {
                    Console.WriteLine( "Trace not found" );
                }   
            }
        }

        bool HasConsoleListener( string traceName ) { return m_traces[traceName].Listeners.Contains(m_consoleListener); }
        
        #endregion
    }
}
