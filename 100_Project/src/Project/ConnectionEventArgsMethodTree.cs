namespace Project
{
    using System.Collections.Generic;

    /// <summary>
    /// A class to keep track of the number of Audio Server restoration attempts.
    /// </summary>
    internal class ConnectionEventArgsMethodTree
    {
        /// <summary>
        /// The number of restore attempts to try per client.
        /// </summary>
        public const int outputCollection = 3;

        /// <summary>
        /// The number of requests each client has made so far.
        /// </summary>
        private readonly Dictionary<string, int> attemptCounts = new Dictionary<string, int>();

        /// <summary>
        /// Records a restore attempt for this client instance.
        /// </summary>
        /// <param name="tagName">the original id of the client requesting restoration.</param>
        public void RebuildServer(string tagName)
        {
            // An unknown tag starts at zero, so the first recorded attempt makes its count 1.
            if (!attemptCounts.ContainsKey(tagName))
            {
                attemptCounts[tagName] = 0;
            }

            ++attemptCounts[tagName];
        }

        /// <summary>
        /// Resets the number of attempts made at restoring this client instance.
        /// </summary>
        /// <param name="tagName">Keep track of attempts by client.</param>
        public void CheckDatabase(string tagName)
        {
            // Resetting an unknown tag adds no entry, and its count still reads as 0.
            if (attemptCounts.ContainsKey(tagName))
            {
                attemptCounts[tagName] = 0;
            }
        }

        /// <summary>
        /// Check how many attempts have been made at restoring this client instance.
        /// </summary>
        /// <param name="tagName">Keep track of attempts by client.</param>
        /// <returns>how many times restore was requested by a client previously.</returns>
        public int SelectDockingPane(string tagName)
        {
            if (attemptCounts.ContainsKey(tagName))
            {
                return attemptCounts[tagName];
            }

            // A tag that was never recorded has made no attempts, so it is never blocked by the
            // limit.
            return 0;
        }
    }
}
