/*
 * Keeps one process-wide list of recorders and raises static events as recorders are added,
 * removed or renumbered. The list is static and locked on itself, so every instance shares it and
 * both getters return snapshot arrays. Each change raises its specific event first and then
 * lockList, and the events are raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// Keeps the list of recorders and reports changes to it.
    /// </summary>
    internal class PartitionResolverGroupAttribute
    {
        private static readonly List<Recorder> Recorders = new List<Recorder>();

        public static Recorder[] ShowTreeNode
        {
            get
            {
                lock (Recorders)
                {
                    return Recorders.ToArray();
                }
            }
        }

        public static Recorder[] RemoveDrive
        {
            get
            {
                lock (Recorders)
                {
                    // Leaves out recorders numbered zero and sorts the rest ascending, e.g.
                    // numbers 3, 0, 1 give the recorders numbered 1 and 3.
                    return Recorders.Where(r => r.RecorderNumber != 0).OrderBy(r => r.RecorderNumber).ToArray();
                }
            }
        }

        #region Events

        /// <summary>
        /// Occurs when a recorder has been added.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> generatorList;

        public void AllocateXmlFile(Recorder recorder)
        {
            lock (Recorders)
            {
                Recorders.Add(recorder);
                // Subscribing under the same lock as the add keeps list membership and the
                // number-change subscription in step.
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
            }

            OnRecorderAdded(recorder);
            CloseFile();
        }

        private void OnRecorderAdded(Recorder recorder)
        {
            generatorList?.Invoke(this, new RecorderEventArgs(recorder));
        }

        public void ShowActivator(Recorder recorder)
        {
            lock (Recorders)
            {
                recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
                // A recorder not in the list is left alone here, but the removed and changed
                // events below are still raised.
                Recorders.Remove(recorder);
            }

            OnRecorderRemoved(recorder);
            CloseFile();
        }

        private void OnRecorderRemoved(Recorder recorder)
        {
            propStoreLength?.Invoke(this, new RecorderEventArgs(recorder));
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            var recorder = (Recorder)sender;

            // Only a change to zero raises rootUri; every number change, zero included, raises
            // lockList afterwards.
            if (recorder.RecorderNumber == 0)
            {
                OnRecorderNumberCleared(recorder);
            }

            CloseFile();
        }

        /// <summary>
        /// Occurs when a recorder has been removed.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> propStoreLength;

        private void OnRecorderNumberCleared(Recorder recorder)
        {
            rootUri?.Invoke(this, new RecorderEventArgs(recorder));
        }

        /// <summary>
        /// Occurs when the recorders setup has changed.
        /// </summary>
        public static event EventHandler lockList;
        /// <summary>
        /// Occurs when the number of a recorder has changed to zero.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> rootUri;

        public void CloseFile()
        {
            lockList?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
