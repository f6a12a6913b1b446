/*
 * Counts restore attempts per client tag name and tracks whether any client has a nonzero count.
 * ActiveRestoreInProgress and its ActiveRestoreChanged event change only when that any-nonzero
 * state flips, which IncrementAttempts and ResetAttempts re-check.
 */
namespace PRIRORA.ProjectLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class RestoreAttemptCounter
    {
        public const int MaxRestoreFailures = 3;

        private readonly Dictionary<string, int> attempts = new Dictionary<string, int>();
        private bool activeRestoreInProgress;

        public event EventHandler ActiveRestoreChanged;

        public bool ActiveRestoreInProgress
        {
            get { return activeRestoreInProgress; }
            private set { activeRestoreInProgress = value; }
        }

        public void AddClient(string tagName)
        {
            if (!attempts.ContainsKey(tagName))
            {
                // A new tag starts at 0 without firing the event; a known tag is reset instead,
                // which can fire it.
                attempts[tagName] = 0;
                return;
            }

            ResetAttempts(tagName);
        }

        public bool ContainsClient(string tagName)
        {
            return attempts.ContainsKey(tagName);
        }

        public void IncrementAttempts(string tagName)
        {
            // Unknown tags are ignored, so AddClient must come first; a tag that was never added
            // always reads 0.
            if (attempts.ContainsKey(tagName))
            {
                attempts[tagName] += 1;
                UpdateActiveRestore();
            }
        }

        public void ResetAttempts(string tagName)
        {
            if (attempts.ContainsKey(tagName))
            {
                attempts[tagName] = 0;
                UpdateActiveRestore();
            }
        }

        public int GetAttemptCount(string tagName)
        {
            if (attempts.ContainsKey(tagName))
            {
                return attempts[tagName];
            }

            return 0;
        }

        private void UpdateActiveRestore()
        {
            // For example, A going to 1 sets true and fires; B then going to 1 fires nothing;
            // resetting A leaves B at 1, so still nothing.
            bool inProgress = attempts.Values.Any(count => count > 0);
            if (inProgress != ActiveRestoreInProgress)
            {
                ActiveRestoreInProgress = inProgress;
                ActiveRestoreChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
