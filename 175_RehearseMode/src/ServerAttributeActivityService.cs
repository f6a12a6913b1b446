/*
 * Keeps a process-wide static list of recorders and announces changes through static events shared
 * by every instance. Adding or removing a recorder updates the list under its lock and tracks the
 * recorder's number changes. It then raises the added or removed event, and finally managerList.
 * Every list change and number change ends with managerList. A number changing to 0 also raises
 * versionAvailable.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;

    /// <summary>
    /// Maintains the set of recorders for this process.
    /// </summary>
    class ServerAttributeActivityService
    {
        public ServerAttributeActivityService()
        {
        }

        static readonly List<Recorder> recorders = new List<Recorder>();

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other threads
        /// change the list.
        /// </summary>
        public static Recorder[] CloseStub
        {
            get
            {
                lock (recorders)
                {
                    return recorders.ToArray();
                }
            }
        }

        public static Recorder[] QuoteOptions
        {
            get
            {
                lock (recorders)
                {
                    // Leaves out recorders numbered 0 and sorts the rest ascending, e.g. numbers
                    // 3, 0, 1 give 1, 3.
                    return recorders.Where(recorder => recorder.RecorderNumber != 0).OrderBy(recorder => recorder.RecorderNumber).ToArray();
                }
            }
        }

        public void DeployDockingPane(Recorder recorder)
        {
            lock (ServerAttributeActivityService.recorders)
            {
                ServerAttributeActivityService.recorders.Add(recorder);
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
            }

            // Raised after the lock is released, so handlers see the list already updated.
            RaiseRecorderAdded(recorder);

            CloneWindow();
        }

        public void IncreaseWindow(Recorder recorder)
        {
            lock (ServerAttributeActivityService.recorders)
            {
                // Removing a recorder that is not in the list leaves it unchanged, but both events
                // are still raised.
                recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
                ServerAttributeActivityService.recorders.Remove(recorder);
            }

            RaiseRecorderRemoved(recorder);

            CloneWindow();
        }

        void OnRecorderNumberChanged(object sender, IntValueEventArgs args)
        {
            var e = (Recorder)sender;

            // Only a change to 0 raises the cleared event; managerList fires for any number
            // change.
            if (e.RecorderNumber == 0)
            {
                RaiseRecorderNumberCleared(e);
            }

            CloneWindow();
        }

        /// <summary>
        /// Static, so subscribers hear every instance, which is passed as the sender.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> containerInstance;

        void RaiseRecorderAdded(Recorder recorder)
        {
            var e = containerInstance;

            if (e != null)
            {
                e(this, new RecorderEventArgs(recorder));
            }
        }

        public static event EventHandler<RecorderEventArgs> logCount;

        void RaiseRecorderRemoved(Recorder recorder)
        {
            var e = logCount;

            if (e != null)
            {
                e(this, new RecorderEventArgs(recorder));
            }
        }

        public static event EventHandler<RecorderEventArgs> versionAvailable;

        void RaiseRecorderNumberCleared(Recorder recorder)
        {
            var e = versionAvailable;

            if (e != null)
            {
                e(this, new RecorderEventArgs(recorder));
            }
        }

        public static event EventHandler managerList;

        public void CloneWindow()
        {
            var e = managerList;

            if (e != null)
            {
                e(this, EventArgs.Empty);
            }
        }
    }
}
