using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    /// <summary>
    /// Keeps the list of registered recorders
    /// </summary>
    internal class RecorderRegistry
    {
        #region Private fields
        /// <summary>
        /// Static and shared by every instance, so all instances see one list and one lock.
        /// </summary>
        private static readonly List<PRIRORA.RehearseMode.Recorder> registeredRecorders = new List<PRIRORA.RehearseMode.Recorder>();
        #endregion
        #region Public properties
        /// <summary>
        /// List of registered recorders
        /// </summary>
        public static PRIRORA.RehearseMode.Recorder[] AllRecorders
        {
            get
            {
                lock (registeredRecorders)
                {
                    // A copy, so callers can iterate without the lock.
                    return registeredRecorders.ToArray();
                }
            }
        }

        /// <summary>
        /// List of enabled recorders
        /// </summary>
        public static PRIRORA.RehearseMode.Recorder[] NumberedRecorders
        {
            get
            {
                lock (registeredRecorders)
                {
                    // Number 0 means disabled; enabled ones come in ascending number order.
                    return registeredRecorders.Where(recorder => recorder.RecorderNumber != 0).OrderBy(recorder => recorder.RecorderNumber).ToArray();
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds a recorder
        /// </summary>
        /// <param name="recorder"></param>
        public void Add(PRIRORA.RehearseMode.Recorder recorder)
        {
            lock (registeredRecorders)
            {
                // No duplicate check; adding a recorder twice lists it twice and subscribes twice.
                registeredRecorders.Add(recorder);
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
            }
            // Events are raised outside the lock so handlers can read the lists without deadlock.
            OnRecorderAdded(recorder);
            OnRecordersChanged();
        }

        /// <summary>
        /// Removes a recorder
        /// </summary>
        /// <param name="recorder"></param>
        public void Remove(PRIRORA.RehearseMode.Recorder recorder)
        {
            lock (registeredRecorders)
            {
                recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
                // Removes only the first occurrence if it was added more than once.
                registeredRecorders.Remove(recorder);
            }
            OnRecorderRemoved(recorder);
            OnRecordersChanged();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Recorder's recorder number changed event handler
        /// </summary>
        /// <param name="sender">Recorder</param>
        /// <param name="e"></param>
        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            var recorder = (PRIRORA.RehearseMode.Recorder)sender;
            // Reaching 0 raises the disabled event; a nonzero change raises only the global
            // changed event.
            if (recorder.RecorderNumber == 0)
            {
                OnRecorderUnnumbered(recorder);
            }
            OnRecordersChanged();
        }

        /// <summary>
        /// Recorder added event
        /// </summary>
        public static event EventHandler<PRIRORA.RehearseMode.RecorderEventArgs> RecorderAdded;

        private void OnRecorderAdded(PRIRORA.RehearseMode.Recorder e)
        {
            RecorderAdded?.Invoke(this, new PRIRORA.RehearseMode.RecorderEventArgs(e));
        }

        /// <summary>
        /// Recorder removed event
        /// </summary>
        public static event EventHandler<PRIRORA.RehearseMode.RecorderEventArgs> RecorderRemoved;

        private void OnRecorderRemoved(PRIRORA.RehearseMode.Recorder e)
        {
            RecorderRemoved?.Invoke(this, new PRIRORA.RehearseMode.RecorderEventArgs(e));
        }

        /// <summary>
        /// Recorder disabled event, raised when a recorder's number becomes zero
        /// </summary>
        public static event EventHandler<PRIRORA.RehearseMode.RecorderEventArgs> RecorderUnnumbered;

        private void OnRecorderUnnumbered(PRIRORA.RehearseMode.Recorder e)
        {
            RecorderUnnumbered?.Invoke(this, new PRIRORA.RehearseMode.RecorderEventArgs(e));
        }
        /// <summary>
        /// Recorders changed global event handler.
        /// Raised if any recorder is added to/removed from the list, or if any recorder has its recorder number changed
        /// </summary>
        public static event EventHandler RecordersChanged;

        /// <summary>
        /// Raises the recorders changed event
        /// </summary>
        public void OnRecordersChanged()
        {
            // Raised after every add, remove and number change.
            RecordersChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
