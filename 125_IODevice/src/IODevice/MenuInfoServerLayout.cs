/*
 * Keeps one array of port lock flags per redundancy rank and reports each flag change through the
 * activeManager event. Setting PrintStub rebuilds every array at the new size and drops all
 * earlier flags. It must happen before any other call, since the dictionary is null until then.
 * QuoteReference writes one flag and announces it. DisconnectAspect announces every flag of a
 * rank, locked or not, without changing any.
 */
namespace PRIRORA.IODevice {
    using PRIRORA.NetworkTypes.Redundancy;
    using PRIRORA.NetworkTypes.IODevice;
    using System;
    using System.Collections.Generic;

    public sealed class MenuInfoServerLayout {
        private Dictionary<RedundancyRank, bool[]> locksByRank;
        private int portCount;

        private static PortLock ToPortLock(bool locked) {
            if (!locked)
                return PortLock.Unlocked;
            return PortLock.Locked;
        }

        public int PrintStub {
            get {
                return portCount;
            }
            set {
                portCount = value;
                // A fresh dictionary with one array per rank value, all flags false.
                locksByRank = new Dictionary<RedundancyRank, bool[]>();
                foreach (object rank in Enum.GetValues(typeof(RedundancyRank)))
                    locksByRank.Add((RedundancyRank)rank, new bool[portCount]);
            }
        }

        public void DisconnectAspect(RedundancyRank rank) {
            bool[] locks = locksByRank[rank];
            for (int index = 0; index < locks.Length; index++) {
                PortLock portLock = ToPortLock(locks[index]);
                RaisePortLockChanged(new BookmarkStreamServerLayout(rank, index, portLock));
            }
        }

        public void QuoteReference(int index, bool locked, RedundancyRank rank) {
            bool[] locks = locksByRank[rank];
            // Checked against that rank's array, so a count of 4 allows indexes 0 to 3.
            if (index < 0 || index >= locks.Length)
                throw new ArgumentOutOfRangeException("index");
            locks[index] = locked;
            RaisePortLockChanged(new BookmarkStreamServerLayout(rank, index, ToPortLock(locked)));
        }

        public event EventHandler<BookmarkStreamServerLayout> activeManager;

        private void RaisePortLockChanged(BookmarkStreamServerLayout args) {
            EventHandler<BookmarkStreamServerLayout> handler = this.activeManager;
            if (handler != null)
                handler(this, args);
        }
    }
}
