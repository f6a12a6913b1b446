/*
 * Hands out meter uids, from the first usable uid up to the Dante ceiling, to SlotRange owners so
 * that no uid has two owners. A uid-to-owner map and an owner-to-uids map are kept in step under
 * one reader-writer lock. Claiming scans upward for free uids and rolls back if the range runs
 * out. Releasing drops an owner's uids from both maps, clearing empties both, and lookups take
 * only the read lock.
 */
using SolteRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using PRIRORA.MeterSlotsLib;
using PRIRORA.Severity;
using PRIRORA;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
    /// <summary>
    /// Central store for claiming slots, "handing out" 
    /// unique numbers and ensuring that two entities
    /// don't get the same unique number.
    /// </summary>
    sealed class ServerSitePartitionOptions
    {
        /// <summary>
        /// Guards both dictionaries; every mutation holds the write lock so the two maps never
        /// disagree.
        /// </summary>
        readonly ReaderWriterLockSlim activeSession = new ReaderWriterLockSlim();
        /// <summary>
        /// Claimed uid to the range that owns it; used to test whether a uid is free.
        /// </summary>
        readonly Dictionary<Int32, SlotRange> parentLock = new Dictionary<Int32, SlotRange>();
        /// <summary>
        /// Range to the uids it was given; used for release and lookup.
        /// </summary>
        readonly Dictionary<SlotRange, Int32[]> optionsCache = new Dictionary<SlotRange, Int32[]>();


        public ServerSitePartitionOptions()
        {
        }



        /// <summary>
        /// Atomically claims as many free meter uids as 
        /// <paramref name="memento"/> requests, assigns them to 
        /// <paramref name="memento"/> and returns whether it succeeded.
        /// </summary>
        /// <param name="memento"></param>
        public Boolean RebuildPath(SlotRange memento)
        {
            var count = memento.Count;

            var managerCollection = new Int32[count];
            // Scan starts at uid 1 on every call, so freed low uids are reused first.
            var p = CommandConverterPartitionOptions.ChangeMemory();

            activeSession.EnterWriteLock();

            try
            { 
                for (var i = 0; i < count; i++)
                {
                    // A uid just assigned is also in the map, so the next iteration steps past it;
                    // with 1 and 2 taken and a count of 2, the range gets 3 and 4.
                    while (parentLock.ContainsKey(p))
                    {
                        p++;
                        // Past the ceiling: undo only this call's claims, leaving Numbers
                        // untouched, and fail.
                        if (!p.RebuildPath())
                        {
                            for (var j = 0; j < i; j++)
                            {
                                parentLock.Remove(managerCollection[j]);
                            }
                            return false;
                        }
                    }

                    managerCollection[i] = p;
                    parentLock[p] = memento;
                }

                optionsCache[memento] = managerCollection;
                // Numbers is set only after every uid was claimed.
                memento.Numbers = managerCollection;
            }
            finally
            {
                activeSession.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Atomically sets <paramref name="memento"/>'s meter ids to 
        /// emptyness and releases them.
        /// </summary>
        /// <param name="memento"></param>
        public Boolean DisconnectBitmap(SlotRange memento)
        {
            activeSession.EnterWriteLock();

            try
            {
                Int32[] criteriaCompiler;

                // A range with no stored uids is reported as not released.
                if (!optionsCache.TryGetValue(memento, out criteriaCompiler))
                {
                    return false;
                }

                foreach (var currentAliasGraph in criteriaCompiler)
                {
                    parentLock.Remove(currentAliasGraph);
                }

                optionsCache.Remove(memento);
                memento.Numbers = Enumerable.Empty<Int32>();
            }
            finally
            {
                activeSession.ExitWriteLock();
            }

            return true;
        }

        public void DisposeFunction()
        {
            activeSession.EnterWriteLock();
            try
            {
                parentLock.Clear();
                optionsCache.Clear();
            }
            finally
            {
                activeSession.ExitWriteLock();
            }
        }

        public int[] ConnectNode(SlotRange memento)
        {
            activeSession.EnterReadLock();
            try
            {
                Int32[] criteriaCompiler;
                
                    // Returns the array stored for the range, or null if it holds no uids.
                    if (optionsCache.TryGetValue(memento, out criteriaCompiler))
                    {
                        return criteriaCompiler;
                    }
                
                return null;
            }
            finally
            {
                activeSession.ExitReadLock();
            }
        }
    }
}
