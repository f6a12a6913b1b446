/*
 * Counts restore attempts per client tag, in memory only. An unknown tag reads as 0, and callers
 * apply the MaxRestoreCount cap.
 */
using System.Collections.Generic;

namespace Project
{
    internal class ClientSpecificMaxRestoreCount
    {
        public const int MaxRestoreCount = 3;

        private readonly Dictionary<string, int> counts = new Dictionary<string, int>();

        public void Increment(string tagName)
        {
            if (!counts.ContainsKey(tagName)) counts[tagName] = 0;

            counts[tagName]++;
        }

        public void Reset(string tagName)
        {
            // An unknown tag stays absent, which GetCount already reports as 0.
            if (counts.ContainsKey(tagName)) counts[tagName] = 0;
        }

        public int GetCount(string tagName)
        {
            if (counts.ContainsKey(tagName)) return counts[tagName];
            return 0;
        }
    }
}
