/*
 * Hooks Windows power-mode changes and turns them into two callback events: InEmbedded is raised
 * on suspend and OnEmbeddedLoaded on resume, and console commands can raise either one by hand.
 * Power events are only handled after searchForAllInEmbedded is called. When
 * ProcessUtil.CopyMethod is false, only the callbacks run. Otherwise Suspend_Drives also makes
 * AssistantSite calls on drive C, has ProcessContext close and reopen its tracked files, and locks
 * and unlocks the other logical drives. A named semaphore and a named manual-reset event are
 * shared across processes: on suspend, a process that finds the semaphore at zero does the drive
 * locking, and on resume the other processes wait until that one has unlocked the drives.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using PRIRORA.UtilsLib;

namespace PRIRORA.EmbeddedUtils
{
    public class EditorResolver : Singleton<EditorResolver>
    {
        /// <summary>
        /// Registering the EMBED commands here makes them available as soon as the instance is
        /// built, before searchForAllInEmbedded subscribes to power events.
        /// </summary>
        public EditorResolver()
        {
            registerCommands();
        }

        /// <summary>
        /// Subscription swaps the delegate with a compare-and-exchange loop instead of a lock. It
        /// builds the combined delegate from the value it read and retries when another thread
        /// changed the field in the meantime, so no concurrent add or remove is lost. Example: two
        /// threads both read null and one stores A; the other's exchange returns A instead of null,
        /// so it loops, rebuilds from A and stores A+B.
        /// </summary>
        public event Action InEmbedded
        {
            add
            {
                Action prev;
                Action curr = inEmbedded;
                do
                {
                    prev = curr;
                    Action next = (Action)Delegate.Combine(prev, value);
                    curr = Interlocked.CompareExchange(ref inEmbedded, next, prev);
                } while (curr != prev);
            }
            remove
            {
                Action prev;
                Action curr = inEmbedded;
                do
                {
                    prev = curr;
                    Action next = (Action)Delegate.Remove(prev, value);
                    curr = Interlocked.CompareExchange(ref inEmbedded, next, prev);
                } while (curr != prev);
            }
        }

        /// <summary>
        /// Same lock-free add and remove as InEmbedded, applied to the resume callbacks.
        /// </summary>
        public event Action OnEmbeddedLoaded
        {
            add
            {
                Action prev;
                Action curr = onEmbeddedLoaded;
                do
                {
                    prev = curr;
                    Action next = (Action)Delegate.Combine(prev, value);
                    curr = Interlocked.CompareExchange(ref onEmbeddedLoaded, next, prev);
                } while (curr != prev);
            }
            remove
            {
                Action prev;
                Action curr = onEmbeddedLoaded;
                do
                {
                    prev = curr;
                    Action next = (Action)Delegate.Remove(prev, value);
                    curr = Interlocked.CompareExchange(ref onEmbeddedLoaded, next, prev);
                } while (curr != prev);
            }
        }

        public void searchForAllInEmbedded()
        {
            if (PRIRORA.UtilsLib.ProcessUtil.CopyMethod)
            {
                // Named objects are shared by every process that opens the same name. The event
                // starts signalled, so a resume that finds no drives locked does not block. For an
                // event that already exists, the initial state argument is ignored.
                whenEmbedding = new EventWaitHandle(true, EventResetMode.ManualReset, "PRIRORA_DriveUnlockedEvent");
                {
                    bool created;
                    // The process that creates the semaphore leaves its count at 0, and each later
                    // opener adds 1. With three processes the count is 2, and only a process that
                    // finds it at 0 on suspend does the locking.
                    selectAll = new Semaphore(0, Int32.MaxValue, "PRIRORA_EmbeddedSuspendResume", out created);
                    if (!created)
                        selectAll.Release();
                }
                Microsoft.Win32.SystemEvents.PowerModeChanged += Suspend_Drives;
            }
            else
            {
                Microsoft.Win32.SystemEvents.PowerModeChanged += Suspend_Files;
            }
        }

        /// <summary>
        /// Used when CopyMethod is false: raises InEmbedded on suspend and OnEmbeddedLoaded on
        /// resume, and ignores any other mode.
        /// </summary>
        private void Suspend_Files(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                callToAddOn();
            }
            else if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                callToReAddOn();
            }
        }

        /// <summary>
        /// The callbacks bracket the drive work: InEmbedded runs before anything is suspended and
        /// OnEmbeddedLoaded after files are resumed. Both run even when FindMemory fails for drive
        /// C.
        /// </summary>
        void Suspend_Drives(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                callToAddOn();
            }
            if (AssistantSite.FindMemory(drive))
            {
                if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
                {
                    Console.WriteLine("Suspending Windows...");
                    if (AssistantSite.SplitTreeNode(drive))
                    {
                        Console.WriteLine("HORM Active.");
                    }
                    else
                    {
                        Console.WriteLine("Error: Cannot activate HORM.");
                    }
                    // Tracked ProcessContext streams are closed before the other drives are
                    // locked; the returned count includes every tracked stream.
                    int count = ProcessContext.CleanProject();
                    Console.WriteLine("{0} files suspended.", count);
                    // WaitOne(0) does not block. A process that gets a count skips locking and
                    // keeps that count until resume. One that finds the count at 0 locks every
                    // other logical drive and clears the shared event, so the other processes wait
                    // on resume.
                    if (!selectAll.WaitOne(0))
                    {
                        ufl_protected_drives = new List<Microsoft.Win32.SafeHandles.SafeFileHandle>();
                        foreach (string logicalDrive in Environment.GetLogicalDrives())
                        {
                            // GetLogicalDrives returns roots such as "D:\", so the first character
                            // is the drive letter; drive C is skipped.
                            char letter = logicalDrive[0];
                            if (letter != drive)
                            {
                                var h = AssistantSite.UncheckDrive(letter);
                                if (h != null)
                                {
                                    ufl_protected_drives.Add(h);
                                    Console.WriteLine("Drive {0} locked.", letter);
                                }
                                else
                                {
                                    Console.WriteLine("Cannot lock drive {0}.", letter);
                                }
                            }
                        }
                        whenEmbedding.Reset();
                    }
                }
                else if (e.Mode == Microsoft.Win32.PowerModes.Resume)
                {
                    Console.WriteLine("Windows Resumed...");

                    // A null list means this process did not lock the drives, so it holds a
                    // semaphore count taken on suspend and must give it back below.
                    bool tookCount = ufl_protected_drives == null;
                    if (ufl_protected_drives != null)
                    {
                        foreach (var h in ufl_protected_drives)
                        {
                            if (!AssistantSite.SelectComponent(h))
                            {
                                Console.WriteLine("Error: Cannot unlock drive.");
                            }
                        }
                        ufl_protected_drives = null;
                        // Setting the shared event releases every process blocked on it below.
                        whenEmbedding.Set();
                    }
                    // The locking process passes straight through. The others block until it has
                    // unlocked the drives, so their files are not reopened while the drives are
                    // still locked.
                    whenEmbedding.WaitOne();
                        
                    Console.WriteLine("Drives where unlocked.");

                    int count = ProcessContext.AllocateFile();
                    // Giving the count back restores the semaphore to its pre-suspend value for
                    // the next cycle.
                    if (tookCount)
                        selectAll.Release();
                    Console.WriteLine("{0} files resumed.", count);
                }
            }
            else
            {
                Console.WriteLine("Error: Drive {0} not protected.", drive);
            }
            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                callToReAddOn();
            }
        }

        private void callToAddOn()
        {
            // Copying the delegate to a local stops a concurrent removal from making the field
            // null between the check and the call.
            Action handler = inEmbedded;
            if (handler != null) handler();
        }

        private void callToReAddOn()
        {
            Action handler = onEmbeddedLoaded;
            if (handler != null) handler();
        }

        private void registerCommands()
        {
            // CALLRES and CALLSUSP raise the callbacks without any power event; INFO prints the
            // mode.
            PRIRORA.CmdInterp.LineAttribute group = Singleton<PRIRORA.CmdInterp.DeploymentFactory>.Instance.ResolveToolbar("EMBED", "Windows Embedded commands");
            group.ConnectFunction(new PRIRORA.CmdInterp.OptionsSet("CALLRES", "Call registered OnResume callback objects", new PRIRORA.CmdInterp.ProjectDesigner(callResumeCommand)));
            group.ConnectFunction(new PRIRORA.CmdInterp.OptionsSet("CALLSUSP", "Call registered OnSuspend callback objects", new PRIRORA.CmdInterp.ProjectDesigner(callSuspendCommand)));
            group.ConnectFunction(new PRIRORA.CmdInterp.OptionsSet("INFO", "Show info about embedded config", new PRIRORA.CmdInterp.ProjectDesigner(showInfoCommand)));
        }

        private void callSuspendCommand()
        {
            callToAddOn();
        }

        private void callResumeCommand()
        {
            callToReAddOn();
        }

        private void showInfoCommand()
        {
            bool embedded = PRIRORA.UtilsLib.ProcessUtil.CopyMethod;
            Console.WriteLine("Running on Windows Embedded: {0}", embedded);
            if (!embedded)
            {
                return;
            }
            // The result of EnableTextFile for drive C is printed as Activated or Deactivated.
            Console.WriteLine("HORM on Drive C: is {0}", AssistantSite.EnableTextFile(drive) ? "Activated" : "Deactivated");
        }

        /// <summary>
        /// Drive C is left unlocked on suspend; ProcessContext.RunProcess likewise returns a plain
        /// FileStream for paths on C.
        /// </summary>
        public const char drive = 'C';
        public const char dataDrive = 'D';

        /// <summary>
        /// Non-null only between a suspend in which this process locked drives and the resume that
        /// follows.
        /// </summary>
        List<Microsoft.Win32.SafeHandles.SafeFileHandle> ufl_protected_drives = null;
        Semaphore selectAll;
        EventWaitHandle whenEmbedding;
        Action inEmbedded;
        Action onEmbeddedLoaded;
    }
}
