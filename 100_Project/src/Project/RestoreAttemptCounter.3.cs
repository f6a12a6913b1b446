using System.Collections.Generic;

namespace Project
{
    /// <summary>
    /// Counts the number of attempts at restoring each client
    /// </summary>
    internal class RestoreAttemptCounter
    {
        /// <summary>
        /// Applies only to network clients; the local audio server uses the marker file instead.
        /// </summary>
        public const int MaxRestoresPerBoot = 3;
        private readonly Dictionary<string, int> attempts = new Dictionary<string, int>();      //!< Stores the number of attempts per client

        /// <summary>
        /// Increments the counter
        /// </summary>
        /// <param name="clientId">The client id to increment the attempt number of</param>
        public void IncrementRestoreAttempts(string clientId)
        {
            // The first increment creates the entry, so the first recorded attempt is 1.
            if (!attempts.ContainsKey(clientId))
            {
                attempts[clientId] = 0;
            }

            attempts[clientId]++;
        }

        /// <summary>
        /// Resets the count for that client
        /// </summary>
        /// <param name="clientId">The client id to reset</param>
        public void ResetNumberOfRestoreAttempts(string clientId)
        {
            // Unknown clients are left out rather than added with zero; the getter already returns
            // 0 for them.
            if (attempts.ContainsKey(clientId))
            {
                attempts[clientId] = 0;
            }

        }   // end of ResetNumberOfRestoreAttempts

        /// <summary>
        /// Gets the number of attempts for that client recorded so far
        /// </summary>
        /// <param name="clientId">The client in question</param>
        /// <returns>The number of attempts</returns>
        public int GetNumberOfRestoreAttempts(string clientId)
        {
            return attempts.ContainsKey(clientId) ? attempts[clientId] : 0;

        }   // end of GetNumberOfRestoreAttempts

    }   // end of class RestoreAttemptCounter
}   // end of namespace Project
