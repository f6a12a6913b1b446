/*
 * Bridges Windows power-mode notifications to registered suspend and resume callbacks and, on
 * Windows Embedded, around a suspend also writes status output, suspends and resumes FileEditor
 * streams and locks drives other than 'C'. ReduceGroup must be called after construction to
 * subscribe, and picks one of two handlers. The embedded handler shares state between the suspend
 * and resume passes: driveContext holds the handles of locked drives, a named semaphore decides
 * whether locking happens, and a named manual-reset event holds the resume pass until drives are
 * released. The constructor also registers an EMBED command group whose commands raise the
 * callbacks by hand.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using PRIRORA.UtilsLib;
using System.Threading;

namespace PRIRORA.EmbeddedUtils {
    public class DatabaseStack : Singleton<DatabaseStack> {
        /// <summary>
        /// Only registers the console commands; no power notification arrives until ReduceGroup is
        /// called.
        /// </summary>
        public DatabaseStack() {
            DefineAction();
        }
        /// <summary>
        /// Each call adds another PowerModeChanged subscription, and on Embedded also replaces both
        /// named handles.
        /// </summary>
        public void ReduceGroup() {
            if (ProcessUtil.IsRunningOnWindowsEmbedded) {
                // if blocked something happened last time, unblock
                driveUnlockedEvent = new EventWaitHandle(true,
                    EventResetMode.ManualReset, "PRIRORA_DriveUnlockedEvent");

                // this semaphore prevent of resuming if no suspend occured before
                // because I saw situations when Windows dispatch "Resume" in 
                // regular process shutdown after an old "PowerModeChanged" subscription
                bool createdNew = false;
                // The count starts at zero only when this process creates the semaphore; if it
                // already exists, one release makes the count positive.
                resumeSemaphore = new Semaphore(0, Int32.MaxValue, "PRIRORA_EmbeddedSuspendResume", out createdNew);
                if (!createdNew) {
                    resumeSemaphore.Release();
                }
                SystemEvents.PowerModeChanged +=
                      new PowerModeChangedEventHandler(this.SystemEvents_PowerModeChanged);
            }
            else {
                SystemEvents.PowerModeChanged +=
                      new PowerModeChangedEventHandler(this.PRIRORA_SystemEvents_PowerModeChanged);
            }
        }
        void PRIRORA_SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            if (e.Mode == PowerModes.Suspend)
                TriggerSuspensionEvent();
            else if (e.Mode == PowerModes.Resume)
                TriggerResume();
        }

        /// <summary>
        /// Suspend callbacks run before the drive work, and resume callbacks only after files are
        /// resumed, so subscribers see drives in a usable state.
        /// </summary>
        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            if (e.Mode == PowerModes.Suspend)
                TriggerSuspensionEvent();

            if (ActionDictionary.ShowDatabase(windowList)) {
                if (e.Mode == PowerModes.Suspend) {
                    Console.WriteLine("Suspending Windows...");

                    if (ActionDictionary.SaveDialog(windowList)) {
                        Console.WriteLine("HORM Active.");
                    }
                    else {
                        Console.WriteLine("Error: Cannot activate HORM.");
                    }

                    // Open FileEditor streams are closed here before drives are locked; their
                    // later writes go to the stream's cache until ResumeAll.
                    int suspendedFileCount = FileEditor.SuspendAll();
                    Console.WriteLine("{0} files suspended.", suspendedFileCount);

                    // A positive count is consumed and locking is skipped, leaving driveContext
                    // null; at zero, every drive is locked.
                    if (!resumeSemaphore.WaitOne(0)) {
                        driveContext = new List<SafeFileHandle>();
                        foreach (string driverLetter in Environment.GetLogicalDrives()) {
                            // For a root such as "D:\", the first character gives 'D'.
                            char driveLetter = driverLetter[0];  // I trust that Environment.GetLogicalDrives()
                            // never returns a mall formated string
                            if (driveLetter == DatabaseStack.windowList)
                                continue; // also paranoid
                            // A null handle means the drive stays unlocked and is only reported;
                            // the remaining drives are still tried.
                            SafeFileHandle driveHandle = ActionDictionary.ToggleDevice(driveLetter);
                            if (driveHandle == null) {
                                Console.WriteLine("Cannot lock drive {0}.", driveLetter);
                            }
                            else {
                                driveContext.Add(driveHandle);
                                Console.WriteLine("Drive {0} locked.", driveLetter);
                            }
                        }

                        // reload event, so unmappers will hold execution until resume
                        driveUnlockedEvent.Reset();
                    }
                }
                else if (e.Mode == PowerModes.Resume) {
                    Console.WriteLine("Windows Resumed...");

                    // in a call backs we will signal that the operation has finished
                    // and bury the context - because it is just a usual handle now
                    bool drivesWereLocked = driveContext != null;
                    if (driveContext != null) {
                        foreach (SafeFileHandle driveHandle in driveContext) {
                            // A failed call is only reported; the remaining handles are still
                            // processed and the list is dropped regardless.
                            bool result = ActionDictionary.QuoteDeployment(driveHandle);
                            if (!result) {
                                Console.WriteLine("Error: Cannot unlock drive.");
                            }
                        }
                        driveContext = null;

                        // let applications invoke their routines
                        driveUnlockedEvent.Set();
                    }

                    // wait to prevent data access until autounmappers has finished
                    driveUnlockedEvent.WaitOne();
                    Console.WriteLine("Drives where unlocked.");

                    // Counts only streams that reopened, or were already open.
                    int resumedFileCount = FileEditor.ResumeAll();
                    // Released only to return a count taken at suspend, and even when some files
                    // failed, so the next suspend cycle is not blocked.
                    if (!drivesWereLocked)
                        resumeSemaphore.Release(); // allow resume if file failed to initialized

                    Console.WriteLine("{0} files resumed.", resumedFileCount);
                }
            }
            else {
                // Reached when ShowDatabase rejects the system drive; no files are suspended and
                // no drives are locked, but callbacks still run.
                Console.WriteLine("Error: Drive {0} not protected.", windowList); // maybe not Embedded
            }

            if (e.Mode == PowerModes.Resume)
                TriggerResume();
        }

        void TriggerSuspensionEvent() {
            // Copying the field into a local makes the null check and the call use the same
            // delegate, even if a subscriber is removed concurrently.
            Action TriggerEvent = suspendHandlers;
            if (TriggerEvent != null)
                TriggerEvent();
        }

        void TriggerResume() {
            Action TriggerEvent = resumeHandlers;
            if (TriggerEvent != null)
                TriggerEvent();
        }

        // windows mapping position
        public const char windowList = 'C';
        /// <summary>
        /// Declared with windowList; no code shown here reads it.
        /// </summary>
        public const char cancelLength = 'D';

        /// <summary>
        /// Non-null only between a suspend that locked drives and the following resume.
        /// </summary>
        List<SafeFileHandle> driveContext;
        Semaphore resumeSemaphore;
        /// <summary>
        /// Signaled except between locking drives and releasing them.
        /// </summary>
        EventWaitHandle driveUnlockedEvent;
        private Action suspendHandlers;
        private Action resumeHandlers;
        private void DefineAction() {
            // Runs from the constructor, so creating this singleton also creates the EMBED group
            // in the shared command scope.
            DatabaseSite polyKeys = global::PRIRORA.UtilsLib.Singleton<DatabaseScope>.Instance.AddSolution("EMBED", "Windows Embedded commands");
            polyKeys.SelectIcon(new ToolbarOptions("CALLRES", "Call registered OnResume callback objects", new StoreLayout(this.CallResumeCommand)));
            polyKeys.SelectIcon(new ToolbarOptions("CALLSUSP", "Call registered OnSuspend callback objects", new StoreLayout(this.CallSuspendCommand)));
            polyKeys.SelectIcon(new ToolbarOptions("INFO", "Show info about embedded config", new StoreLayout(this.ShowInfoCommand)));

        }
        private void CallSuspendCommand() {
            TriggerSuspensionEvent();
        }
        private void CallResumeCommand() {
            TriggerResume();
        }
        private void ShowInfoCommand() {
            bool flag;
            // The assignment both prints the flag and keeps it for the early return off Embedded.
            Console.WriteLine("Running on Windows Embedded: {0}", flag = ProcessUtil.IsRunningOnWindowsEmbedded);
            if (!flag) {
                return;
            }
            // Queries drive 'C' only.
            Console.WriteLine("HORM on Drive C: is {0}", (ActionDictionary.ExtractToolbar('C') ? "Activated" : "Deactivated"));
        }
        public event Action fontHeader
        {
            add
            {
                Action action = this.suspendHandlers;
                Action action2;
                // Lock-free add: the combined delegate is published only if the field still holds
                // the value it was built from; otherwise it retries with the newer value, so no
                // concurrent add or remove is lost.
                do
                {
                    action2 = action;
                    Action value2 = (Action)Delegate.Combine(action2, value);
                    action = Interlocked.CompareExchange<Action>(ref this.suspendHandlers, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                Action action = this.suspendHandlers;
                Action action2;
                do
                {
                    action2 = action;
                    Action value2 = (Action)Delegate.Remove(action2, value);
                    action = Interlocked.CompareExchange<Action>(ref this.suspendHandlers, value2, action2);
                }
                while (action != action2);
            }
        }
        /// <summary>
        /// Same compare-and-swap pattern as fontHeader, applied to the resume callbacks.
        /// </summary>
        public event Action lockPosition
        {
            add
            {
                Action action = this.resumeHandlers;
                Action action2;
                do
                {
                    action2 = action;
                    Action value2 = (Action)Delegate.Combine(action2, value);
                    action = Interlocked.CompareExchange<Action>(ref this.resumeHandlers, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                Action action = this.resumeHandlers;
                Action action2;
                do
                {
                    action2 = action;
                    Action value2 = (Action)Delegate.Remove(action2, value);
                    action = Interlocked.CompareExchange<Action>(ref this.resumeHandlers, value2, action2);
                }
                while (action != action2);
            }
        }
    }
}
