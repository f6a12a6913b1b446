/*
 * Holds the fixed set of numbered rehearsal slots, which the static constructor creates once, and
 * the send/return component pair currently routed to each slot. The constructor is private, so All
 * and Count always reflect the same single array. SetPathSendReturnComponentPair swaps a slot's
 * pair under that slot's own lock. Then, outside the lock, it raises PathIOChanged with the old
 * and new pairs and calls RehearsalEnvironment.OnPathsConfigurationChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using RehearseMode;

namespace PRIRORA.RehearseMode
{
    internal sealed class RehearsalSlot
    {
        public const string LockToRehearsalInput = "LockToRehearsalInput";
        /// <summary>
        /// There is one slot per number from Min to Max inclusive of the PerRehearsalSlot regularity;
        /// for example, Min 1 and Max 160 give 160 slots.
        /// </summary>
        static RehearsalSlot()
        {
            var min = AssignerRegularityHelper.Min(AssignerRegularity.PerRehearsalSlot);
            var count = AssignerRegularityHelper.Max(AssignerRegularity.PerRehearsalSlot) - min + 1;
            allSlots = Enumerable.Range(min, count).Select(number => new RehearsalSlot(number)).ToArray();
        }
        private readonly object syncRoot = new object();
        /// <summary>
        /// Assigned only in the static constructor, which runs before any use of All or Count.
        /// </summary>
        private static readonly RehearsalSlot[] allSlots;
        private readonly int number;
        private PairedIO pathSendReturnComponentPair;
        private RehearsalSlot(int number)
        {
            this.number = number;
        }
        public static uint Count
        {
            get
            {
                return (uint)RehearsalSlot.allSlots.Length;
            }
        }
        public static IEnumerable<RehearsalSlot> All
        {
            get
            {
                // This returns the array itself typed as IEnumerable. RecorderSlotAllocator calls
                // ToArray on it to get a copy it can index.
                return allSlots;
            }
        }
        public int Number
        {
            get
            {
                return number;
            }
        }
        public PairedIO PathSendReturnComponentPair
        {
            get
            {
                return pathSendReturnComponentPair;
            }
            private set
            {
                pathSendReturnComponentPair = value;
            }
        }
        /// <summary>
        /// Does nothing when the new pair equals the current one, null on null included.
        /// </summary>
        public void SetPathSendReturnComponentPair(PathId pathId, PairedIO pairedIO)
        {
            PathIOChangeEventArgs eventArgs;
            lock (syncRoot)
            {
                // Equality is decided by PairedIO.Equals on the current pair. Neither event is
                // raised for a no-op change.
                if (PathSendReturnComponentPair == null ? pairedIO == null : PathSendReturnComponentPair.Equals(pairedIO))
                {
                    return;
                }
                eventArgs = new PathIOChangeEventArgs
                {
                    OldPathIO = PathSendReturnComponentPair,
                    NewPathIO = pairedIO
                };
                PathSendReturnComponentPair = pairedIO;
            }
            // Both notifications run after the lock is released, so handlers do not run while this
            // slot's syncRoot is held.
            OnPathIOChanged(eventArgs);
            RehearsalEnvironment.OnPathsConfigurationChanged();
        }
        public event EventHandler<PathIOChangeEventArgs> PathIOChanged;
        private void OnPathIOChanged(PathIOChangeEventArgs eventArgs)
        {
            // The delegate is read once into a local, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PathIOChanged;
            if (handler == null)
            {
                return;
            }
            handler(this, eventArgs);
        }
    }
}
