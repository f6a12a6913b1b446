/*
 * Counts restore attempts per client name in memory; ClientRestore compares the count with
 * MaxAttempts, and a name never seen reads as zero.
 */
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace Project
{
    internal class ClientRestoreAttempts
    {
        public const int MaxAttempts = 3;

        private readonly Dictionary<string, int> attempts = new Dictionary<string, int>();

        public void AddAttempt(string clientName)
        {
            if (!attempts.ContainsKey(clientName))
            {
                attempts[clientName] = 0;
            }
            // A first call stores 0 and then increments it, so two calls make GetAttempts return
            // 2.
            attempts[clientName]++;
        }

        public void ResetAttempts(string clientName)
        {
            if (attempts.ContainsKey(clientName))
            {
                attempts[clientName] = 0;
            }
        }

        public int GetAttempts(string clientName)
        {
            return attempts.ContainsKey(clientName) ? attempts[clientName] : 0;
        }
    }
}
