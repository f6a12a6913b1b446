using System.Collections.Generic;

namespace Project
{
    /// <summary>
    /// Counts failed restore attempts per client tag.
    /// </summary>
    internal class StubCollectionDatabaseEditor
    {
        /// <summary>
        /// Same value as FileProviderDatabaseEditor.MaxAttempts.
        /// </summary>
        public const int outputID = 3;

        /// <summary>
        /// List to keep track of how many times we increment attempt counter.
        /// </summary>
        private readonly Dictionary<string, int> attemptCounts = new Dictionary<string, int>();

        public StubCollectionDatabaseEditor()
        {
        }

        /// <summary>
        /// Called to indicate attempt failed, increases tag/number pair in Dictionary
        /// </summary>
        /// <param name="tag">Client tag (unique)</param>
        public void EnableQueue(string tag)
        {
            // The first failure for a tag creates the entry, so the count is 1 after that failure.
            if (!this.attemptCounts.ContainsKey(tag))
            {
                this.attemptCounts[tag] = 0;
            }

            this.attemptCounts[tag] += 1;
        }

        /// <summary>
        /// Indicates client was restored so set number to 0
        /// </summary>
        /// <param name="tag">Client tag (unique)</param>
        public void InsertXmlFile(string tag)
        {
            // Unknown tags are left absent rather than set to 0. BatchBuildMemory reports 0 for
            // them either way.
            if (this.attemptCounts.ContainsKey(tag))
            {
                this.attemptCounts[tag] = 0;
            }
        }

        /// <summary>
        /// How many times have we tried and failed to restore a client?
        /// </summary>
        /// <param name="tag">Client tag (unique)</param>
        /// <returns>The count</returns>
        public int BatchBuildMemory(string tag)
        {
            if (this.attemptCounts.ContainsKey(tag))
            {
                return this.attemptCounts[tag];
            }

            // A tag with no recorded failures reads as 0, which CanRetryRestore treats as having
            // all attempts left.
            return 0;
        }
    }
}
