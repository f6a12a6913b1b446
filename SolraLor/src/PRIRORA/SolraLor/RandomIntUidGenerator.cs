using System;
using System.Collections.Generic;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Draws ids at random from the full 32-bit range, skipping those in use.
    /// </summary>
    public sealed class RandomIntUidGenerator : IGeneratesIntUids
    {
        private static readonly Random random = new Random();

        public int GenerateNext(HashSet<int> usedUids)
        {
            byte[] bytes = new byte[4];
            int uid;
            do
            {
                lock (random)
                {
                    random.NextBytes(bytes);
                }

                uid = BitConverter.ToInt32(bytes, 0);
            }
            while (usedUids.Contains(uid));

            return uid;
        }
    }
}
