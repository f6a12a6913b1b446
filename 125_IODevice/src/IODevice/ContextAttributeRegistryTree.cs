/*
 * Keeps one array of lock flags per redundancy rank and reports lock states through the
 * parentVersion event. Setting UnregisterEditor stores the port count and rebuilds an array of
 * that length for every RedundancyRank value. LoadControl changes one flag and raises an event for
 * it. InsertPane raises one event per port with the current state of each port in a rank.
 * UnregisterEditor must be set before InsertPane or LoadControl is called, because the dictionary
 * does not exist until then.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    public sealed class ContextAttributeRegistryTree
    {
        public ContextAttributeRegistryTree()
        {
        }

        private Dictionary<RedundancyRank, bool[]> locks;

        private static PortLock ToPortLock(bool locked)
        {
            if (!locked)
            {
                return PortLock.Unlocked;
            }

            return PortLock.Locked;
        }

        private int count;

        public int UnregisterEditor
        {
            set
            {
                count = value;
                // A new dictionary replaces the old one, so every earlier flag is dropped and all
                // ports of all ranks start as unlocked (false) after each set.
                locks = new Dictionary<RedundancyRank, bool[]>();
                foreach (Object rank in Enum.GetValues(typeof (RedundancyRank)))
                {
                    locks.Add((RedundancyRank) rank, new bool[count]);
                }
            }

            get { return count; }
        }

        public void InsertPane(RedundancyRank rank)
        {
            bool[] rankLocks = this.locks[rank];

            // Events are raised in index order; with a count of 3 the handlers see indexes 0, 1
            // and 2.
            for (int index = 0; index < rankLocks.Length; index++)
            {
                PortLock portLock = ToPortLock(rankLocks[index]);
                OnPortLockChanged(new ConnectionCollectionRegistryTree(rank, index, portLock));
            }
        }

        public void LoadControl(int index, bool locked, RedundancyRank rank)
        {
            bool[] rankLocks = this.locks[rank];

            // Each rank's array length equals the last count set, so with a count of 4 only
            // indexes 0 to 3 are accepted.
            if (index < 0 || index >= rankLocks.Length)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            rankLocks[index] = locked;
            OnPortLockChanged(new ConnectionCollectionRegistryTree(rank, index, ToPortLock(locked)));
        }

        public event EventHandler<ConnectionCollectionRegistryTree> parentVersion;

        private void OnPortLockChanged(ConnectionCollectionRegistryTree e)
        {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a null invocation.
            EventHandler<ConnectionCollectionRegistryTree> handler = parentVersion;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
