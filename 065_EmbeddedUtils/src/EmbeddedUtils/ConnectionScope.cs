/*
 * Turns Windows power-mode changes into the suspend and resume events exposed here. On a Windows
 * Embedded process it also coordinates drive locking and file suspension between processes. The
 * constructor only registers three commands under EMBED, and nothing reacts to power changes until
 * CloseActivator subscribes a handler. With BatchBuildProcess set, a named semaphore and a named
 * manual-reset event, shared by name between processes, decide which process locks the drives
 * other than C at suspend. At resume they hold back file reopening until those locks are released,
 * while GroupQueue.DeleteBuilder and ClearPackage close and reopen the wrapped files around each
 * transition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using PRIRORA.UtilsLib;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// Listens to systems suspend/resume events from Windows and notifies
    /// HORM about that. Also, it controls the Embedded Suspend/Resume.
    /// </summary>
    public class ConnectionScope : Singleton<ConnectionScope>
    {
        /// <summary>
        /// Drive letter passed to the VectorFactory checks; the drive loop and GroupQueue compare
        /// against a literal 'C' instead, so changing this alone leaves them on C.
        /// </summary>
        public const char activeOutput = 'C';
        public const char currentOptions = 'D';

        /// <summary>
        /// Handles of the drives this instance locked at suspend; it is non-null only from such a
        /// suspend until the next resume, and resume uses that to decide whether to unlock and
        /// signal.
        /// </summary>
        private List<SafeFileHandle> containerCount;
        /// <summary>
        /// Named semaphore whose count is one less than the number of instances that opened it, so
        /// at suspend all but one take a slot and skip locking.
        /// </summary>
        private Semaphore windowToken;
        /// <summary>
        /// Named manual-reset event created signaled; the locking instance resets it after locking
        /// and sets it after unlocking, and every instance waits on it at resume.
        /// </summary>
        private EventWaitHandle previousSyncObject;

        public ConnectionScope()
        {
            IncreaseMenu();
        }

        // Raised when Windows suspends; the caller should suspend itself.
        public event Action currentUrl;

        // Raised when Windows resumes; the caller should resume itself.
        public event Action categoryInstance;

        public void CloseActivator()
        {
            if (ProcessUtil.BatchBuildProcess)
            {
                previousSyncObject = new EventWaitHandle(true, EventResetMode.ManualReset, "PRIRORA_DriveUnlockedEvent");
                bool heapCreated = false;
                // Example: the first process creates the semaphore with count 0 and skips the
                // release; a second and third open it and release, leaving 2, so at suspend two
                // instances take a slot and the third, finding 0, locks the drives.
                windowToken = new Semaphore(0, int.MaxValue, "PRIRORA_EmbeddedSuspendResume", out heapCreated);
                if (!heapCreated)
                    windowToken.Release();
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemPowerModeChanged);
            }
            else
            {
                // Outside Windows Embedded no drives or files are touched; power changes only
                // raise the two events.
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemPowerModeChangedDemoMode);
            }
        }

        private void SystemPowerModeChangedDemoMode(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                PrintCommand();
            }
            else if (e.Mode == PowerModes.Resume)
            {
                ExitActivator();
            }
        }

        private void SystemPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                // Suspend subscribers are told before any drive or file work starts.
                PrintCommand();
            }

            if (VectorFactory.CheckView(activeOutput))
            {
                if (e.Mode == PowerModes.Suspend)
                {
                    Console.WriteLine("Suspending Windows...");
                    if (VectorFactory.EditBitmap(activeOutput))
                        Console.WriteLine("HORM Active.");
                    else Console.WriteLine("Error: Cannot activate HORM.");
                    int aCount = GroupQueue.DeleteBuilder();
                    Console.WriteLine("{0} files suspended.", aCount);

                    // WaitOne(0) does not block; false means no slot was left, so this instance is
                    // the one that locks.
                    if (false == this.windowToken.WaitOne(0))
                    {
                        this.containerCount = new List<SafeFileHandle>();
                        foreach (string dname in Environment.GetLogicalDrives())
                        {
                            char drive = dname[0];
                            if (drive != 'C')
                            {
                                SafeFileHandle aLock = VectorFactory.ResolveMethod(drive);
                                // A failed lock is reported and left out of the list, so resume
                                // never tries to unlock that drive.
                                if (aLock != null)
                                {
                                    this.containerCount.Add(aLock);
                                    Console.WriteLine("Drive {0} locked.", drive);
                                }
                                else
                                    Console.WriteLine("Cannot lock drive {0}.", drive);
                            }
                        }
                        // Resetting after locking makes every instance's resume wait until these
                        // drives are unlocked again.
                        this.previousSyncObject.Reset();
                    }
                }
                else if (e.Mode == PowerModes.Resume)
                {
                    Console.WriteLine("Windows Resumed...");
                    // Captured before the list is cleared: false means this instance took a
                    // semaphore slot at suspend, true that it locked the drives.
                    bool tookLocks = this.containerCount != null;
                    if (this.containerCount != null)
                    {
                        foreach (SafeFileHandle aLock in this.containerCount)
                        {
                            if (!VectorFactory.EditTreeNode(aLock))
                                Console.WriteLine("Error: Cannot unlock drive.");
                        }
                        this.containerCount = null;
                        // Setting the event releases every instance blocked in the wait that
                        // follows, this one included.
                        this.previousSyncObject.Set();
                    }
                    // avoid unlocking drives before suspending them - click Recover
                    this.previousSyncObject.WaitOne();
                    Console.WriteLine("Drives where unlocked.");


                    {
                        // Files are reopened only after the drives are unlocked, and a slot taken at
                        // suspend is returned so the next suspend can lock them again.
                        int aCount = GroupQueue.ClearPackage();
                        if (!tookLocks)
                            this.windowToken.Release();
                        Console.WriteLine("{0} files resumed.", aCount);
                    }
                }
            }
            else
                Console.WriteLine("Error: Drive {0} not protected.", 'C');

            // Resume subscribers are told after drives and files are back, and also when drive C
            // is not protected.
            if(e.Mode == PowerModes.Resume)
                ExitActivator();
        }

        void PrintCommand()
        {
            if (currentUrl != null)
                currentUrl();
        }
        void ExitActivator()
        {
            if (categoryInstance != null)
                categoryInstance();
        }

        private void IncreaseMenu()
        {
            // CALLRES and CALLSUSP raise the resume and suspend events by hand, without any drive
            // or file work.
            PRIRORA.CmdInterp.DeploymentList dispenser = Singleton<PRIRORA.CmdInterp.ProjectTree>.Instance.UpdateCommand("EMBED", "Windows Embedded commands");
            dispenser.EditImage(new PRIRORA.CmdInterp.CommandService("CALLRES", "Call registered OnResume callback objects", this.GeneratePlugin));
            dispenser.EditImage(new PRIRORA.CmdInterp.CommandService("CALLSUSP", "Call registered OnSuspend callback objects", this.UnregisterTextFile));
            dispenser.EditImage(new PRIRORA.CmdInterp.CommandService("INFO", "Show info about embedded config", this.CloseWindow));
        }

        private void UnregisterTextFile()
        {
            PrintCommand();
        }

        private void GeneratePlugin()
        {
            ExitActivator();
        }

        private void CloseWindow()
        {
            bool winEmbedded = ProcessUtil.BatchBuildProcess;
            Console.WriteLine("Running on Windows Embedded: {0}",winEmbedded);

            if (winEmbedded)
            {
                bool c = VectorFactory.AllocateForm(activeOutput);
                Console.WriteLine("HORM on Drive C: is {0}", c?"Activated" : "Deactivated");
            }
        }

    }

}
