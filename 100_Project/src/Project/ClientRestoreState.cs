using System;
using System.Collections.Generic;
using System.Linq;

namespace Project
{
    /// <summary>
    /// This class encapsulates the current state of a restore attempt with regard to this client. If the restore attempt fails for
    /// this client this class records the number of failures and permits access to this change.
    /// </summary>
    internal class ClientRestoreState
    {
        /// <summary>
        /// A client with this many counted attempts is refused, so it gets at most three tries
        /// between successes.
        /// </summary>
        public const int NumberOfRestoreAttemptsPerClient = 3;


        private bool activeRestoreInProgress;


        private readonly Dictionary<string, int> attemptCounts = new Dictionary<string, int>();


        public event EventHandler RestoreStateChanged;

        public bool ActiveRestoreInProgress
        {
            get => activeRestoreInProgress;
            private set => activeRestoreInProgress = value;
        }


        /// <summary>
        /// A known tag is reset to zero rather than left unchanged.
        /// </summary>
        public void AddClient(string tagName)
        {
            if (!attemptCounts.ContainsKey(tagName))
            {
                attemptCounts[tagName] = 0;
            }
            else
            {
                ResetAttempts(tagName);
            }
        }


        public bool ContainsClient(string tagName)
        {
            return attemptCounts.ContainsKey(tagName);
        }


        /// <summary>
        /// Unknown tags are ignored, so AddClient must be called first.
        /// </summary>
        public void IncrementAttempts(string tagName)
        {
            if (attemptCounts.ContainsKey(tagName))
            {
                attemptCounts[tagName]++;
                UpdateRestoreState();
            }
        }


        public void ResetAttempts(string tagName)
        {
            if (attemptCounts.ContainsKey(tagName))
            {
                attemptCounts[tagName] = 0;
                UpdateRestoreState();
            }
        }


        public int GetAttempts(string tagName)
        {
            if (attemptCounts.ContainsKey(tagName))
            {
                return attemptCounts[tagName];
            }

            return 0;
        }

        /// <summary>
        /// Work out whether to fire the restore state changed event, then call it if necessary. Only to be called after
        /// adding, removing or updating the clients dictionary.
        /// 
        /// Fire the event if the new state differs from ActiveRestoreInProgress.
        /// </summary>
        private void UpdateRestoreState()
        {
            // A restore counts as in progress while any count is above zero. The event fires only
            // on a change, e.g. counts going from 1 to 2 raise nothing.
            var newEarlierClientRestoreState = attemptCounts.Values.Any(count => count > 0);
            if (newEarlierClientRestoreState != ActiveRestoreInProgress)
            {
                ActiveRestoreInProgress = newEarlierClientRestoreState;
                RestoreStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
