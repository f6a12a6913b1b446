using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// For Windows Embedded, creates command EMBED: to allow suspend/resume
    /// for embedded operations.
    /// </summary>
    public class MenuAttributeRegistryTree : Singleton<MenuAttributeRegistryTree>
    {
        /// <summary>
        /// Drive C:, protected drive with volatile HORM. 
        /// </summary>
        public const char lastOutput = 'C';

        /// <summary>
        /// Drive letter that the file wrapper never buffers for; the suspend handler also skips
        /// locking it.
        /// </summary>
        public const char idInitialized = 'D';

        /// <summary>
        /// List with locked drives.
        /// When resuming, all drives will be unlocked
        /// and the files resumed before unlocking the system.
        /// </summary>
        private List<SafeFileHandle> previousColor;

        /// <summary>
        /// Counter to verify multiple calls to suspend.
        /// </summary>
        private System.Threading.Semaphore categoryPosition;

        /// <summary>
        /// True while this instance holds a count taken from the semaphore on suspend.
        /// </summary>
        private bool suspendCountTaken;

        /// <summary>
        /// <para>Signal on while suspending to block thread where
        /// Resume() has been called.</para>
        /// <para>Signaled when resume process is done.
        /// All threads awaiting this signal will proceed.</para>
        /// </summary>
        private System.Threading.EventWaitHandle managerCollection;

        public MenuAttributeRegistryTree()
        {
            // Only registers the EMBED command; the suspend and resume handlers are not hooked up
            // until InsertConfigAndTestStream runs.
            BuildPackageAndTestStream();
        }

        /// <summary>
        /// Initialize embedded callbacks.
        /// </summary>
        public void InsertConfigAndTestStream()
        {
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                // Named, manual-reset, and created signaled, so Resume does not block unless a
                // suspend has reset it first.
                managerCollection = new System.Threading.EventWaitHandle(
                    true, EventResetMode.ManualReset, "PRIRORA_DriveUnlockedEvent");

                // Semaphore to know if the suspend process has been called,
                // since the OnSuspend event could be called multiple times.
                bool createdNew;
                // Named with an initial count of zero. Only the instance that finds it already
                // existing releases once. Suspend then locks drives only when no count is
                // available.
                categoryPosition = new System.Threading.Semaphore(
                    0, int.MaxValue, "PRIRORA_EmbeddedSuspendResume", out createdNew);
                // When another instance created the semaphore first, this release gives one count,
                // so this instance's first suspend skips locking the drives.
                if (!createdNew)
                    categoryPosition.Release();

                // Subscribe to events to perform required actions.
                NodeDictionaryStubLoader.urlList +=
                    new EventHandler(OrderPathAndTestStream);
                // Each Windows Embedded call adds handlers again, so calling it twice makes every
                // suspend and resume run twice.
                NodeDictionaryStubLoader.cancelInitialized +=
                    new EventHandler(CloneConfigAndTestStream);
            }
        }
     
        /// <summary>
        /// Called on suspend to activate HORM and lock storage devices,
        /// so that they are in read-only (consistent) state.
        /// </summary>
        /// <param name="urlList"></param>
        /// <param name="cancelInitialized"></param>
        private void OrderPathAndTestStream(object urlList, EventArgs cancelInitialized)
        {
            // Activate volatile system
            if (ActivityEventArgsRegistryTree.ExtractBuilder(lastOutput))
            {
                Console.WriteLine("Suspending Windows...");

                // Whether HORM activates or not, suspension continues and only the result is
                // printed.
                if (ActivityEventArgsRegistryTree.SelectMenu(lastOutput))
                    Console.WriteLine("HORM Active.");
                else
                    Console.WriteLine("Error: Cannot activate HORM.");

                // Suspend in-memory files before suspending Windows
                int count = AssistantInvokerRegistryTree.RebuildImage();
                Console.WriteLine("{0} files suspended.", count);

                // Takes a count without waiting. A count left by another instance means drive
                // locking is skipped for this suspend.
                if (!suspendCountTaken && categoryPosition.WaitOne(0))
                    suspendCountTaken = true;
                else if (!suspendCountTaken)
                {
                    // Lock storage devices            
                    previousColor = new List<SafeFileHandle>();
                    // Every logical drive except the protected one is opened and locked, including
                    // removable and network drives, if the lock call succeeds.
                    foreach (string drive in Environment.GetLogicalDrives())
                    {
                        char c = drive[0];
                        if (c == lastOutput)
                            continue;
                        SafeFileHandle h = ActivityEventArgsRegistryTree.DisposeDirectory(c);
                        // A failed lock is only reported. That drive is left out of the list, so
                        // resume never tries to unlock it.
                        if (h != null)
                        {
                            previousColor.Add(h);
                            Console.WriteLine("Drive {0} locked.", c);
                        }
                        else
                            Console.WriteLine("Cannot lock drive {0}.", c);
                    }

                    // Device is locked, signal reactivation wait.
                    managerCollection.Reset();
                }
            }
            else
                Console.WriteLine("Error: Drive {0} not protected.", lastOutput);
        }

        /// <summary>
        /// Called on resume to unlock drives and resume files on memory.
        /// </summary>
        /// <param name="urlList"></param>
        /// <param name="cancelInitialized"></param>
        private void CloneConfigAndTestStream(object urlList, EventArgs cancelInitialized)
        {
            // Resume Windows
            if (ActivityEventArgsRegistryTree.ExtractBuilder(lastOutput))
            {
                Console.WriteLine("Windows Resumed...");

                // A null list means this instance locked nothing on the last suspend. The event is
                // then left as it was, so the wait below depends on some other party having set
                // it.
                if (previousColor != null)
                {
                    // Unlock devices
                    foreach (SafeFileHandle h in previousColor)
                    {
                        // A failed unlock is reported, but the remaining drives are still tried
                        // and the list is cleared anyway.
                        if (!ActivityEventArgsRegistryTree.ProcessNetwork(h))
                            Console.WriteLine("Error: Cannot unlock drive.");
                    }

                    // Clearing the list makes a repeated resume skip unlocking and go straight to
                    // the wait.
                    previousColor = null;

                    // Device is unlocked, signal dependent threads.                    
                    managerCollection.Set();
                }

                // Wait for signal indicating drives unlocked before
                // accessing any file on device.
                managerCollection.WaitOne();
                // In-memory writes are only written back after the wait, so they reach drives that
                // are already unlocked.
                Console.WriteLine("Drives where unlocked.");

                // Resume in-memory files
                int count = AssistantInvokerRegistryTree.ResolveDockingPane();
                // A count taken on suspend is given back, so the next suspend behaves the same.
                if (suspendCountTaken)
                {
                    suspendCountTaken = false;
                    categoryPosition.Release();
                }

                Console.WriteLine("{0} files resumed.", count);
            }
            else
                Console.WriteLine("Error: Drive {0} not protected.", lastOutput);
        }

        /// <summary>
        /// Command EMBED: to manage embedded on-suspend/on-resume events.
        /// </summary>
        private void BuildPackageAndTestStream()
        {
            // The command is registered in the constructor, so it is available even when not
            // running on Windows Embedded.
            SymbolScope embedInfo = Singleton<DriveSerializer>.Instance.
                NavigateReferenceAndTestStream("EMBED", "Windows Embedded commands");

            embedInfo.HideMethod(new TeltanexScope("INFO", "Show info about embedded config",
                DeployToolbarAndTestStream));
        }

        /// <summary>
        /// Embedded info command.
        /// </summary>
        private void DeployToolbarAndTestStream()
        {
            bool onEmbedded = ProcessUtil.IsRunningOnWindowsEmbedded;
            Console.WriteLine("Running on Windows Embedded: {0}", onEmbedded);

            // On other systems only the first line is printed and no drive is queried.
            if (!onEmbedded)
                return;

            Console.WriteLine("HORM on Drive C: is {0}",
                ActivityEventArgsRegistryTree.QuoteDisk(lastOutput) ? "Activated" : "Deactivated");           
        }
    }
}
