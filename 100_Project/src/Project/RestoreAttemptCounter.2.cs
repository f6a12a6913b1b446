using System.Collections.Generic;

namespace Project
{
    /// <summary>
    /// Class to track how  many times we've tried to reload clients of a given name
    /// </summary>
    class RestoreAttemptCounter
    {
        /// <summary>
        /// Counts are kept in memory per tag name, so they start again from zero when the process
        /// restarts.
        /// </summary>
        public const int MaxAttempts = 3;
        private readonly Dictionary<string, int> attempts = new Dictionary<string, int>(); 

        public void IncrementAttempts(string tagName)
        {
            if (!attempts.ContainsKey(tagName))
            {
                // First use starts at zero, so the first attempt records 1.
                attempts[tagName] = 0;
            }
            attempts[tagName] += 1;
        }

        public void ResetAttempts(string tagName)
        {
            // Reset keeps the key at zero rather than removing it; GetAttempts returns 0 either
            // way.
            if (attempts.ContainsKey(tagName))
            {
                attempts[tagName] = 0;
            }
        }

        public int GetAttempts(string tagName)
        {
            if (attempts.ContainsKey(tagName)) return attempts[tagName];
            return 0;
        }
    }
}
