/*
 * Counts restore attempts per client tag and reports whether any registered client has a nonzero
 * count. Each increment or reset recomputes ActiveRestoreInProgress and raises
 * ActiveRestoreChanged only when that flag flips. Increment and reset ignore unregistered tags,
 * and GetRestoreCount reads them as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class ClientRestoreTracker
    {
        public const int RestoreRetryLimit = 3;
        private bool activeRestoreInProgress;
        private readonly Dictionary<string, int> restoreCounts = new Dictionary<string, int>();

        public event EventHandler ActiveRestoreChanged;

        public ClientRestoreTracker()
        {
        }

        public bool ActiveRestoreInProgress
        {
            get { return activeRestoreInProgress; }
            private set { activeRestoreInProgress = value; }
        }

        public void RegisterClient(string clientTag)
        {
            // A new tag starts at zero without recomputing the flag; a known tag is reset through
            // ResetRestoreCount, which may clear the flag and raise the event.
            if (!restoreCounts.ContainsKey(clientTag))
            {
                restoreCounts[clientTag] = 0;
            }
            else
            {
                // reset restore count for client...
                ResetRestoreCount(clientTag);
            }
        }

        public bool IsClientRegistered(string clientTag)
        {
            return restoreCounts.ContainsKey(clientTag);
        }

        public void IncrementRestoreCount(string clientTag)
        {
            if (restoreCounts.ContainsKey(clientTag))
            {
                restoreCounts[clientTag] += 1;
                UpdateActiveRestoreState();
            }
        }

        public void ResetRestoreCount(string clientTag)
        {
            if (restoreCounts.ContainsKey(clientTag))
            {
                restoreCounts[clientTag] = 0;
                UpdateActiveRestoreState();
            }
        }

        public int GetRestoreCount(string clientTag)
        {
            return restoreCounts.ContainsKey(clientTag) ? restoreCounts[clientTag] : 0;
        }

        private void UpdateActiveRestoreState()
        {
            // Example: counts {A:0, B:2} make this true; resetting B gives {A:0, B:0} and false,
            // so the event fires once for each change of state.
            bool restoreStarted = restoreCounts.Values.Any(v => v > 0);

            // This could be re-entered, so check that we're not sending multiple 
            // events that are determined by the previous state of ActiveRestoreInProgress
            if (restoreStarted != ActiveRestoreInProgress)
            {
                ActiveRestoreInProgress = restoreStarted;
                ActiveRestoreChanged?.Invoke(this, EventArgs.Empty);
            }
        }

    }
}
