using System;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace IOActionManagement {
    /// <summary>
    /// Multi-value cache of Timecodes.  Caches both timecode and InputAction source.
    /// </summary>
    internal sealed class SelectionCollection : Assistant<TimecodeInputAction> {
        /// <summary>
        /// Lazy thread-safe singleton.
        /// </summary>
        private static readonly Lazy<SelectionCollection> instance = new Lazy<SelectionCollection>
        (
            () => new SelectionCollection()
        );

        /// <summary>
        /// Internal cache of input actions.  Does not allow non-timecode actions or null values.
        /// </summary>
        private List<TimecodeInputAction> actions = new List<TimecodeInputAction>();

        /// <summary>
        /// Cache for the lower index of the previous cache value for the input data.
        /// </summary>
        private CacheRange previousRange;

        /// <summary>
        /// Cache for the upper index of the active cache value.
        /// </summary>
        private CacheRange nextRange;

        /// <summary>
        /// Object used as lock for all the singleton's functions to prevent thread synchronization conflicts.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Default thread safe instance of the singleton object.
        /// </summary>
        public static SelectionCollection QuoteDeployment {
            get {
                return instance.Value;
            }
        }

        /// <summary>
        /// Cache the input action and connect it to the singleton's input processing logic.
        /// </summary>
        /// <param name="timecodeInputAction">Input action to cache.</param>
        protected override void SaveStub(TimecodeInputAction timecodeInputAction) {
            if(timecodeInputAction == null) {
                throw new ArgumentNullException("timecodeInputAction");
            }

            lock(this.syncRoot) {
                // The list is replaced whole, never edited in place, so each save works from a
                // fresh copy of SortVector made under the lock. All cached indices refer to this
                // list.
                actions = new List<TimecodeInputAction>(this.SortVector);
                ResetCache();
            }

            // The listener is attached on every save. Only ReplaceToolbar detaches it, and only
            // once no actions remain.
            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(GenerateSelection);

            // Cached ranges hold indices into the old list, so they must be cleared once the list
            // is replaced.
            ResetCache();
        }

        /// <summary>
        /// Remove an inputaction from the cache.  If the caching is now empty, stop processing input.
        /// </summary>
        /// <param name="timecodeInputAction">Input action to remove from the cache.</param>
        protected override void ReplaceToolbar(TimecodeInputAction timecodeInputAction) {
            bool isEmpty;

            lock (this.syncRoot) {
                actions = new List<TimecodeInputAction>(this.SortVector);

                isEmpty = actions.Count == 0;
                ResetCache();
            }

            if (isEmpty) {
                Singleton<TimecodePortManager>.Instance.DetachInputActionListener(GenerateSelection);
            }

            ResetCache();
        }

        /// <summary>
        /// Reset cache optimizations.
        /// </summary>
        private void ResetCache() {
            lock (this.syncRoot) {
                previousRange = null;
                nextRange = null;
            }
        }

        /// <summary>
        /// Process input.  Currently assumes that timecodes are arriving in sequential order.
        /// </summary>
        /// <param name="sender">Input sender.</param>
        /// <param name="input">Input that triggered the event.</param>
        public void GenerateSelection(object sender, TimecodeInputEventArgs input) {
            List<TimecodeInputAction> actionsToFire;

            // A null argument or null Data is an error, unlike non-timecode data, which is simply
            // ignored.
            if (input == null || input.Data == null) {
                throw new ArgumentNullException("input");
            }

            Timecode timecode = input.Data as Timecode;

            actionsToFire = null;

            lock(this.syncRoot) {
                // Data that is not a Timecode is ignored silently, as is any input while no
                // actions are stored.
                if (actions.Count == 0 || timecode == null) {
                    return;
                }

                // Check input value against cache.

                // If input equals the upper index, search forward.
                if(nextRange != null && timecode == nextRange.Data) {
                    // The input matched the cached next timecode, so every action sharing it
                    // fires. The window then slides forward: that range becomes the previous one.
                    actionsToFire = actions.GetRange(nextRange.Lower, nextRange.Count);

                    previousRange = nextRange;

                    int nextIndex = nextRange.Upper + 1;

                    // With timecodes [A,A,B,C], the range for A is Lower 0, Count 2, Upper 1.
                    // nextIndex is then 2, giving a next range of B with Lower 2 and Count 1. Past
                    // the last action, nextRange becomes null.
                    nextRange = nextIndex < actions.Count ? FindRangeForward(nextIndex, actions.ElementAt(nextIndex).Data) : null;
                }

                // If input equals the lower index, search backward.
                else if(previousRange != null && timecode == previousRange.Data) {
                    // The input matched the cached previous timecode. This mirrors the forward
                    // case, with the window sliding one distinct timecode backward.
                    actionsToFire = actions.GetRange(previousRange.Lower, previousRange.Count);

                    nextRange = previousRange;

                    int nextIndex = previousRange.Lower - 1;

                    // Before index 0, previousRange becomes null.
                    previousRange = nextIndex >= 0 ? FindRangeBackward(nextIndex, actions.ElementAt(nextIndex).Data) : null;
                }

                // If input is more or less than the cached values, merely determine which ones we need now.
                else if((nextRange != null && timecode > nextRange.Data) || (previousRange != null && timecode < previousRange.Data)) {
                    // A jump past either cached timecode fires nothing. It only rebuilds the
                    // ranges around the new position.
                    UpdateRanges(timecode);
                }

                // Otherwise, default use-case.
                else if(previousRange == null && nextRange == null) {
                    // After a reset both ranges are null, so actions are matched by a linear scan.
                    // Later inputs in order then use the cached ranges.
                    actionsToFire = actions.FindAll(inputAction => inputAction.Data == timecode).ToList();

                    UpdateRanges(timecode);
                }
            }

            // Fire the actions' Input data after releasing the lock.
            if(actionsToFire != null && actionsToFire.Count > 0) {
                // Actions fire after syncRoot is released, so their handlers run without holding
                // the lock that other inputs and saves wait on.
                FireActions(actionsToFire, input);
            }
        }

        /// <summary>
        /// Determine which actions need updating.
        /// </summary>
        /// <param name="timecode">Timecode of interest.</param>
        private void UpdateRanges(Timecode timecode) {
            lock(this.syncRoot) {
                Timecode lowTimecode = (Timecode)actions[0].Data;
                Timecode highTimecode = (Timecode)actions[actions.Count - 1].Data;
                Timecode activeTimecode;

                // Below the first stored timecode there is no previous range. The next range is
                // the group at the start of the list.
                if(timecode < lowTimecode) {
                    previousRange = null;
                    nextRange = FindRangeForward(0, lowTimecode);
                }
                else if(timecode > highTimecode) {
                    nextRange = null;
                    previousRange = FindRangeBackward(actions.Count - 1, highTimecode);
                }
                else {
                    for(int index = 0; index < actions.Count; index++) {

                        activeTimecode = (Timecode)actions[index].Data;

                        // The first timecode greater than the input marks the boundary. The group
                        // ending at index - 1 becomes previous, and the group starting here
                        // becomes next.
                        if(activeTimecode > timecode) {
                            Timecode previousTimecode = (Timecode)actions[index - 1].Data;

                            previousRange = index != 0 ? FindRangeBackward(index - 1, previousTimecode) : null;
                            nextRange = FindRangeForward(index, activeTimecode);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Iterate through the collection until we find the continuity of an input action of interest.
        /// </summary>
        /// <param name="startIndex">Index to start examining.</param>
        /// <param name="timecode">Data of interest noted by startIndex.</param>
        /// <returns>Upper and lower index associated with the input data.</returns>
        private CacheRange FindRangeForward(int startIndex, Timecode timecode) {
            int activeIndex = startIndex;
            lock(this.syncRoot) {
                // This relies on the list being sorted, so equal timecodes sit next to each other.
                // The scan stops at the first different value or at the end of the list.
                while(activeIndex < actions.Count && (Timecode)actions[activeIndex].Data == timecode) {
                    ++activeIndex;
                }
            }

            // With startIndex 2 and the scan stopping at 4, the result is Lower 2 and Count 2.
            return new CacheRange(startIndex, activeIndex - startIndex, timecode);
        }

        /// <summary>
        /// Iterate the collection backward until we find the ending edge of an input action of interest.
        /// </summary>
        /// <param name="startIndex">Index to start examining.</param>
        /// <param name="timecode">Data of interest noted by startIndex.</param>
        /// <returns>Upper and lower index associated with the input data.</returns>
        private CacheRange FindRangeBackward(int startIndex, Timecode timecode) {
            int activeIndex = startIndex;

            lock(this.syncRoot) {
                // The scan stops at the first different value or below index 0.
                while(activeIndex >= 0 && (Timecode)actions[activeIndex].Data == timecode) {
                    --activeIndex;
                }
            }

            // With startIndex 5 and the scan stopping at 2, the result is Lower 3 and Count 3,
            // covering indices 3 to 5.
            return new CacheRange(activeIndex + 1, startIndex - activeIndex, timecode);
        }

        /// <summary>
        /// Fire the actiondata for each action of a selected timecode.
        /// </summary>
        /// <param name="actionsToFire">Timecode actions to fire.</param>
        /// <param name="input">Event arguments to assign to each action's data.</param>
        private static void FireActions(List<TimecodeInputAction> actionsToFire, TimecodeInputEventArgs input) {
            if(actionsToFire == null || actionsToFire.Count == 0) {
                return;
            }

            // Null entries are skipped, so a list containing them still fires the rest.
            foreach(TimecodeInputAction action in actionsToFire.Where(inputAction => inputAction != null)) {
                action.Fire(input);
            }
        }

        /// <summary>
        /// Wrapper for storing cached pointer components.
        /// </summary>
        private class CacheRange {
            private int lower;
            private int upper;
            private int count;
            private Timecode data;

            /// <summary>
            /// Index of the first item in consecutive values.
            /// </summary>
            public int Lower {
                get {
                    return lower;
                }
                private set {
                    lower = value;
                }
            }

            /// <summary>
            /// Index of the last item in consecutive values.
            /// </summary>
            public int Upper {
                get {
                    return upper;
                }
                private set {
                    upper = value;
                }
            }

            /// <summary>
            /// Number of consecutive values.  Convenience parameter.
            /// </summary>
            public int Count {
                get {
                    return count;
                }
                private set {
                    count = value;
                }
            }

            public Timecode Data {
                get {
                    return data;
                }
                private set {
                    data = value;
                }
            }

            public CacheRange(int lower, int count, Timecode data) {
                Lower = lower;
                Count = count;
                // Upper is derived, not stored independently. For example, Lower 3 with Count 3
                // gives Upper 5.
                Upper = lower + count - 1;

                Data = data;
            }
        }
    }
}
