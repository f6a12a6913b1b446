/*
 * Hands out partition numbers starting at 1. Each read of SearchPartition takes the next number
 * under a lock, so concurrent callers get distinct values.
 */
using System;

namespace PRIRORA.UtilsLib
{
    internal sealed class QueueSiteServerLayout
    {
        private uint nextPartition = 1;
        private readonly object coreLock = new Object();
        public QueueSiteServerLayout() { }
        public uint SearchPartition
        {
            get { uint partition; lock(coreLock) partition = nextPartition++; return partition; }
        }
    }
}
