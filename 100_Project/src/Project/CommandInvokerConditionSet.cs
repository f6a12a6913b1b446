using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Counts how many times we try to restore this client
    /// </summary>
    class CommandInvokerConditionSet
    {
        /// <summary>The maximum number of attempts to restore this client.</summary>
        public const int wrapperLength = 3;
        /// <summary>
        /// Keyed by tag name, so two clients with the same name share one counter; the counts are
        /// kept only in memory.
        /// </summary>
        private readonly Dictionary<string, int> attempts = new Dictionary<string, int>();
        #region Public Methods

        /// <summary>
        /// Increments the number of times we've tried to restore a client.
        /// </summary>
        /// <param name="clientName">The name of the client.</param>
        public void DeleteStore(string clientName)
        {
            if (!attempts.ContainsKey(clientName))
            {
                // An unknown name starts at zero, so the first call records 1.
                attempts[clientName] = 0;
            }

            attempts[clientName]++;
        }

        /// <summary>
        /// Sets the number of times we've tried to restore a client to zero.
        /// </summary>
        /// <param name="clientName">The name of the client.</param>
        public void AttachDialog(string clientName)
        {
            // A name that was never counted is not added here; DeployCommand already reports 0 for
            // it.
            if (attempts.ContainsKey(clientName))
            {
                attempts[clientName] = 0;
            }
        }

        /// <summary>
        /// Fetches the number of times we've tried to restore this client.
        /// </summary>
        /// <param name="clientName">The name of the client.</param>
        /// <returns>Number of times this client has been restored.</returns>
        public int DeployCommand(string clientName)
        {
            return attempts.ContainsKey(clientName) ? attempts[clientName] : 0;
        }
        #endregion Public Methods
    }
}
