/*
 * Counts opens per client tag in a plain dictionary with no locking. DetachBookmark adds one,
 * starting from zero for an unseen tag. JoinAspect resets an existing tag to zero.
 * UnregisterEditor returns the count, or 0 for an unknown tag.
 */
using System.Collections.Generic;
namespace Project
{
    /// <summary>
    /// Keeps track of the number of outstanding form opens per client tag.
    /// </summary>
    internal class DomainConverterRegistryTree
    {
        public const int urlList = 3;

        private readonly Dictionary<string, int> openCounts = new Dictionary<string, int>();

        public DomainConverterRegistryTree() {
        }

        public void DetachBookmark(string clientTag) {
            if(!openCounts.ContainsKey(clientTag)) {
                openCounts[clientTag] = 0;
            }
            openCounts[clientTag] = openCounts[clientTag] + 1;
        }

        public void JoinAspect(string clientTag) {
            if (openCounts.ContainsKey(clientTag)) {
                // The key is kept with a zero count rather than removed, and unknown tags are left
                // untouched.
                openCounts[clientTag] = 0;
            }
        }

        public int UnregisterEditor(string clientTag) {
            return openCounts.ContainsKey(clientTag) ? openCounts[clientTag] : 0;
        }
    }
}
