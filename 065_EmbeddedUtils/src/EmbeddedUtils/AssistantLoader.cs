using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.ConstrainedExecution;

using PRIRORA.UtilsLib;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using PRIRORA.CmdInterp;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// This static class handles the suspending and resuming of Windows Embedded systems.
    /// On suspending, it enables the HORM to prevent any modification to drive C:,
    /// suspends the PersistentFile streams and locks all drives except C:.
    /// On resuming, it unlocks all locked drives and resumes the PersistentFile streams.
    /// </summary>
    public class AssistantLoader : Singleton<AssistantLoader>
    {
        public event Action nodeToken;
        public event Action sessionToken;

        private List<SafeFileHandle> nextLog;   // handles to locked drives
        private Semaphore valuesList;				// semaphore released if the drives are NOT locked
        private EventWaitHandle lineCount;	// shared event to unlock drives on resuming

        public const char cancel = 'C';           // drives that must be protected from writing
        public const char pathAvailable = 'D';

        public AssistantLoader()
        {
            // Registers the EMBED console commands as soon as the singleton is built, before
            // JoinActivity is called.
            DisconnectDevice();
        }

        /// <summary>
        /// To be called once, to start listening to power mode changes.
        /// Creates a shared event object to unlock drives and a semaphore to prevent multiple
        /// suspend/resume instances running at the same time.
        /// It listens to power mode events, but an effective suspend/resume action will only
        /// take place on Embedded systems. If not running on embedded systems, only the
        /// registered callbacks are called.
        /// </summary>
        public void JoinActivity()
        {
            if ( ProcessUtil.IsRunningOnWindowsEmbedded )
            {
                // Named and manual-reset, so every process that opens it shares one event. It
                // starts signaled because the drives are writable until a suspend locks them.
                lineCount  = new EventWaitHandle( true, EventResetMode.ManualReset, "PRIRORA_DriveUnlockedEvent" );    // signaled while drives can be written (not locked)
                bool created;
                // The semaphore starts at zero. Each later process that opens the existing
                // semaphore adds one to its count. WaitOne(0) below returns false only while the
                // count is zero.
                valuesList = new Semaphore( 0, Int32.MaxValue, "PRIRORA_EmbeddedSuspendResume", out created );	// mutual exclusion semaphore
                if ( ! created )
                    valuesList.Release(); // single instance check-in

                // Only embedded systems get the full suspend/resume handler. Elsewhere
                // FreeComponent just runs the registered callbacks.
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler( SortBitmap );
            }
            else
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler( FreeComponent );
        }

        private void FreeComponent( object childHandler, PowerModeChangedEventArgs sessionPosition )
        {
            if ( sessionPosition.Mode == PowerModes.Suspend )
                AttachDirectory();
            else if ( sessionPosition.Mode == PowerModes.Resume )
                RegisterAssembly();
        }

        private void SortBitmap( object childHandler, PowerModeChangedEventArgs sessionPosition )
        {
            // Suspend callbacks run first, and run even when drive C: cannot be protected.
            if ( sessionPosition.Mode == PowerModes.Suspend )
                AttachDirectory();

            if ( AspectSettings.IncreasePane( cancel ) )
            {
                if ( sessionPosition.Mode == PowerModes.Suspend )
                {
                    Console.WriteLine( "Suspending Windows..." );
                    // HORM is enabled on C: before anything else, which is why C: is left out of
                    // the drive locking below.
                    if ( AspectSettings.DisableBookmark( cancel ) )             // enable HORM
                        Console.WriteLine( "HORM Active." );
                    else
                        Console.WriteLine( "Error: Cannot activate HORM." );

                    // Files are suspended while the drives are still unlocked, so pending data can
                    // still reach the disk before the locks are taken.
                    int count = VectorResolver.CleanTextFile();   // flush caches to disk (unlocked)
                    Console.WriteLine( "{0} files suspended.", count );

                    // Only when no count is available does this process lock the drives and become
                    // the one that must unlock them on resume.
                    if ( ! valuesList.WaitOne( 0 ) )
                    {
                        nextLog = new List<SafeFileHandle>();

                        string[] logRest = Environment.GetLogicalDrives();
                        foreach ( string drive in logRest )
                        {
                            char letter = drive[ 0 ];
                            // C: is skipped because HORM already protects it. A drive that cannot
                            // be locked is reported and left out of the list.
                            if ( letter != cancel )
                            {
                                SafeFileHandle lock_ = AspectSettings.DisconnectBookmark( letter );
                                if ( lock_ != null )
                                {
                                    nextLog.Add( lock_ );

                                    Console.WriteLine( "Drive {0} locked.", letter );
                                }
                                else
                                    Console.WriteLine( "Cannot lock drive {0}.", letter );
                            }
                        }

                        // Reset only after locking, so any process waiting on resume blocks until
                        // the owner of the locks calls Set.
                        lineCount.Reset();
                    }
                }
                else if ( sessionPosition.Mode == PowerModes.Resume )
                {
                    Console.WriteLine( "Windows Resumed..." );

                    // Only the process that took the locks has a list. Clearing it after unlocking
                    // makes a second resume skip this block.
                    bool lockedHere = nextLog != null;
                    if ( lockedHere )
                    {
                        foreach ( SafeFileHandle lock_ in nextLog )
                        {
                            if ( ! AspectSettings.ExtractToolbar( lock_ ) )
                                Console.WriteLine( "Error: Cannot unlock drive." );
                        }

                        nextLog = null;
                        lineCount.Set();    // signal other running instances of this monitor app
                    }

                    // Blocks without a timeout until the event is signaled. If the process holding
                    // the locks never resumes, this waits forever.
                    lineCount.WaitOne();    // wait for all drives to be unlocked by this and other apps

                    Console.WriteLine( "Drives where unlocked." );

                    // Streams are reopened only after the drives are unlocked, because reopening
                    // and replaying writes needs writable drives.
                    int count = VectorResolver.UnregisterProcess();  // re-enable writing to the persistent files
                    // Returns the count taken on suspend to the shared semaphore once this process
                    // has finished resuming. The process that locked the drives took none.
                    if ( ! lockedHere )
                        valuesList.Release();

                    Console.WriteLine( "{0} files resumed.", count );
                }
            }
            else
                Console.WriteLine( "Error: Drive {0} not protected.", cancel );

            // Resume callbacks run last, after drives and files are available again, and also when
            // C: was not protected.
            if ( sessionPosition.Mode == PowerModes.Resume )
                RegisterAssembly();
        }

        private void AttachDirectory()
        {
            // Copied to a local first, so an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            Action copyView = nodeToken;

            if ( copyView != null )
                copyView();
        }

        private void RegisterAssembly()
        {
            Action copyView = sessionToken;

            if ( copyView != null )
                copyView();
        }

        //
        // Registration of command line commands
        //
        private void DisconnectDevice()
        {
            AddinType plugin = ControlToken.Instance.DisposePlugin( "EMBED", "Windows Embedded commands" );

            // These commands only fire the callbacks. They do not lock, unlock, suspend or resume
            // anything.
            plugin.ToggleConnection( new Symbol("CALLRES", "Call registered OnResume callback objects", ExtractProject) );
            plugin.ToggleConnection( new Symbol("CALLSUSP", "Call registered OnSuspend callback objects", AttachTextFile) );
            plugin.ToggleConnection( new Symbol("INFO", "Show info about embedded config", PrintComponent) );
        }

        private void AttachTextFile()
        {
            AttachDirectory();
        }

        private void ExtractProject()
        {
            RegisterAssembly();
        }

        private void PrintComponent()
        {
            bool isE = ProcessUtil.IsRunningOnWindowsEmbedded;

            Console.WriteLine( "Running on Windows Embedded: {0}", isE );

            if ( ! isE )
                return;
            // Only reports the HORM state of C:. It does not change it.
            Console.WriteLine( "HORM on Drive C: is {0}", AspectSettings.OrderTreeNode( cancel ) ? "Activated" : "Deactivated" );
        }
    }
}
