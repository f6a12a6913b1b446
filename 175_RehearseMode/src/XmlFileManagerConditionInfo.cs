/*
 * Keeps one process-wide list of recorders, shared by every instance and guarded by locking on the
 * list itself, and raises static events as recorders are added or removed or have their number
 * cleared. CheckSelection and ListPane change the list and this instance's RecorderNumberChanged
 * subscription under the lock. They then raise the specific event and finally the general
 * windowHeader event outside the lock. Both static properties return copies, so callers can
 * enumerate them while the list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    /// <summary>
    /// Static access to RM records
    /// </summary>
    internal class XmlFileManagerConditionInfo
    {

        #region ( Access recorders )

        private static readonly List<Recorder> existingRecorders = new List<Recorder>();

        public static Recorder[] CheckMenu
        {
            get
            {
                lock (XmlFileManagerConditionInfo.existingRecorders)
                {
                    return existingRecorders.ToArray();
                }
            }
        }

        public static Recorder[] NavigateLine
        {
            get
            {
                lock (existingRecorders)
                {
                    // Recorders numbered 0 are left out and the rest are sorted ascending, so
                    // numbers 3, 0 and 1 yield the recorders numbered 1 and 3.
                    return existingRecorders.Where(r => r.RecorderNumber != 0).OrderBy(r => r.RecorderNumber).ToArray();
                }
            }
        }

        public void CheckSelection(Recorder recorder)
        {
            lock (XmlFileManagerConditionInfo.existingRecorders)
            {
                // List.Add does not reject duplicates, so adding the same recorder twice stores it
                // twice and subscribes this handler twice.
                XmlFileManagerConditionInfo.existingRecorders.Add(recorder);
                recorder.RecorderNumberChanged += this.OnRecorderNumberChanged;
            }
            this.RaiseRecorderAdded(recorder);
            this.ClosePage();
        }

        public void ListPane(Recorder recorder)
        {
            lock (XmlFileManagerConditionInfo.existingRecorders)
            {
                // The handler removed is the one bound to this instance, so removal unsubscribes
                // only when called on the instance that added the recorder.
                recorder.RecorderNumberChanged -= this.OnRecorderNumberChanged;
                XmlFileManagerConditionInfo.existingRecorders.Remove(recorder);
            }
            this.RaiseRecorderRemoved(recorder);
            this.ClosePage();
        }


        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            var r = (Recorder)sender;
            // A number dropping to 0 raises the cleared event first, and the general change event
            // follows for every number change.
            if (r.RecorderNumber == 0)
            {
                this.RaiseRecorderNumberCleared(r);
            }
            this.ClosePage();
        }

        #endregion


        #region Expose events

        public static event EventHandler<RecorderEventArgs> wrapperSet;


        private void RaiseRecorderAdded(Recorder recorder)
        {
            EventHandler<RecorderEventArgs> handler = XmlFileManagerConditionInfo.wrapperSet;
            if (handler != null)
            {
                handler(this, new RecorderEventArgs(recorder));
            }
        }
        public static event EventHandler<RecorderEventArgs> outputDisposed;

        private void RaiseRecorderRemoved(Recorder recorder)
        {
            EventHandler<RecorderEventArgs> existingRecorderLost = XmlFileManagerConditionInfo.outputDisposed;
            if (existingRecorderLost != null)
            {
                existingRecorderLost.Invoke(this, new RecorderEventArgs(recorder));
            }
        }


        public static event EventHandler<RecorderEventArgs> optionsCollection;

        private void RaiseRecorderNumberCleared(Recorder recorder)
        {
            EventHandler<RecorderEventArgs> childItemAdded = XmlFileManagerConditionInfo.optionsCollection;
            if (childItemAdded != null)
            {
                childItemAdded(this, new RecorderEventArgs(recorder));
            }
        }


        public static event EventHandler windowHeader;

        public void ClosePage()
        {
            EventHandler childContainerChanged = XmlFileManagerConditionInfo.windowHeader;
            if (childContainerChanged != null)
            {
                childContainerChanged(this, EventArgs.Empty);
            }
        }

        #endregion

    }
}
