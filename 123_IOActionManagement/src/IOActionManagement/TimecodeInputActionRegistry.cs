/*
 * Fires timecode input actions whose timecode equals the incoming timecode. Each change in
 * registration copies the base class's sorted snapshot into timecodeActions and clears the cached
 * groups. Every registration attaches OnTimecodeInput to the TimecodePortManager, and the listener
 * is detached once no actions remain. Each input is checked first against two cached runs of equal
 * timecode, one on each side of the last position, so steady forward or backward playback needs
 * only one group lookup; a jump falls back to a full scan and LocateGroups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    internal sealed class TimecodeInputActionRegistry : InputActionRegistry<TimecodeInputAction>
    {
        private static readonly Lazy<TimecodeInputActionRegistry> instance = new Lazy<TimecodeInputActionRegistry>(() => new TimecodeInputActionRegistry());

        public static TimecodeInputActionRegistry Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null action, then rebuilds timecodeActions from the
        /// sorted snapshot and clears both groups, so the next input scans the new set in full.
        /// </summary>
        protected override void OnRegistered(TimecodeInputAction timecodeInputAction)
        {
            if (timecodeInputAction == null)
            {
                throw new ArgumentNullException(nameof(timecodeInputAction));
            }
            lock (this.syncRoot)
            {
                timecodeActions = new List<TimecodeInputAction>(Actions);
                ResetGroups();
            }
            // This runs on every registration; the port manager ignores a listener already attached.
            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(OnTimecodeInput);
            ResetGroups();
        }

        /// <summary>
        /// isEmpty is read under the lock and the listener is detached after the lock is released,
        /// and only once no timecode actions remain.
        /// </summary>
        protected override void OnUnregistered(TimecodeInputAction timecodeInputAction)
        {
            bool isEmpty;
            lock (this.syncRoot)
            {
                timecodeActions = new List<TimecodeInputAction>(Actions);
                isEmpty = timecodeActions.Count == 0;
                ResetGroups();
            }
            if (isEmpty)
            {
                Singleton<TimecodePortManager>.Instance.DetachInputActionListener(OnTimecodeInput);
            }
            ResetGroups();
        }

        private void ResetGroups()
        {
            lock (this.syncRoot)
            {
                previousGroup = null;
                nextGroup = null;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException when input or its Data is null, and returns quietly when
        /// Data is not a Timecode or no actions exist. A match with nextGroup fires it and moves
        /// both groups one step forward, and a match with previousGroup fires it and moves both
        /// back. A jump past nextGroup or before previousGroup, or having no cached groups, fires
        /// every equal entry and relocates the groups. Any other timecode lies between the cached
        /// groups, where no action sits, and fires nothing.
        /// </summary>
        public void OnTimecodeInput(object sender, TimecodeInputEventArgs input)
        {
            if (input == null || input.Data == null)
            {
                throw new ArgumentNullException("input");
            }
            var timecode = input.Data as Timecode;
            List<TimecodeInputAction> actionsToFire = null;
            lock (this.syncRoot)
            {
                if (timecodeActions.Count == 0 || timecode == null)
                {
                    return;
                }
                if (nextGroup != null && timecode == nextGroup.Data)
                {
                    // With data [10,10,20,30,30] and nextGroup at Lower 2 for 20, input 20 fires
                    // index 2; previousGroup becomes that group and nextGroup becomes the 30s at
                    // Lower 3, Count 2.
                    actionsToFire = timecodeActions.GetRange(nextGroup.Lower, nextGroup.Count);
                    previousGroup = nextGroup;
                    int nextIndex = nextGroup.Upper + 1;
                    nextGroup = nextIndex < timecodeActions.Count ? this.GetGroupForward(nextIndex, (Timecode)timecodeActions.ElementAt(nextIndex).Data) : null;
                }
                else if (previousGroup != null && timecode == previousGroup.Data)
                {
                    actionsToFire = timecodeActions.GetRange(previousGroup.Lower, previousGroup.Count);
                    nextGroup = previousGroup;
                    int previousIndex = previousGroup.Lower - 1;
                    previousGroup = previousIndex >= 0 ? this.GetGroupBackward(previousIndex, (Timecode)timecodeActions.ElementAt(previousIndex).Data) : null;
                }
                else if ((nextGroup != null && timecode > nextGroup.Data) || (previousGroup != null && timecode < previousGroup.Data) || (previousGroup == null && nextGroup == null))
                {
                    actionsToFire = timecodeActions.FindAll(action => (Timecode)action.Data == timecode).ToList();
                    LocateGroups(timecode);
                }
            }
            // Actions fire after the lock is released, from lists that GetRange or FindAll copied,
            // so other threads are not blocked by handlers and later changes to timecodeActions do
            // not alter this batch.
            if (actionsToFire != null && actionsToFire.Count > 0)
            {
                FireActions(actionsToFire, input);
            }
        }

        /// <summary>
        /// Reads the first and last entries, so the list must be non-empty, which OnTimecodeInput
        /// checks first. Before the first entry only nextGroup is set, and after the last only
        /// previousGroup. Otherwise the loop finds the first entry later than the timecode, which
        /// is never index 0 because the timecode is at least first. For [10,10,20,30] and 15, index
        /// 2 holds 20, so previousGroup is Lower 0, Count 2 and nextGroup is Lower 2, Count 1.
        /// </summary>
        private void LocateGroups(Timecode timecode)
        {
            lock (this.syncRoot)
            {
                var first = (Timecode)timecodeActions[0].Data;
                var last = (Timecode)timecodeActions[timecodeActions.Count - 1].Data;
                if (timecode < first)
                {
                    previousGroup = null;
                    nextGroup = this.GetGroupForward(0, first);
                    return;
                }
                if (timecode > last)
                {
                    nextGroup = null;
                    previousGroup = this.GetGroupBackward(timecodeActions.Count - 1, last);
                    return;
                }
                for (int index = 0; index < timecodeActions.Count; index++)
                {
                    var current = (Timecode)timecodeActions[index].Data;
                    if (current > timecode)
                    {
                        var previous = (Timecode)timecodeActions[index - 1].Data;
                        previousGroup = index != 0 ? this.GetGroupBackward(index - 1, previous) : null;
                        nextGroup = this.GetGroupForward(index, current);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Counts upward the run of entries equal to timecode from start: start 3 over
        /// [10,10,20,30,30] stops at index 5, giving Lower 3, Count 2, Upper 4.
        /// </summary>
        private TimecodeGroup GetGroupForward(int start, Timecode timecode)
        {
            int index;
            lock (this.syncRoot)
            {
                for (index = start; index < timecodeActions.Count && (Timecode)timecodeActions[index].Data == timecode; index++)
                {

                }
            }
            return new TimecodeGroup(start, index - start, timecode);
        }

        /// <summary>
        /// Mirror of GetGroupForward, moving down: start 4 over [10,10,20,30,30] stops at index 2,
        /// giving Lower 3, Count 2.
        /// </summary>
        private TimecodeGroup GetGroupBackward(int start, Timecode timecode)
        {
            int index;
            lock (this.syncRoot)
            {
                for (index = start; index >= 0 && (Timecode)timecodeActions[index].Data == timecode; index--)
                {

                }
            }
            return new TimecodeGroup(index + 1, start - index, timecode);
        }

        /// <summary>
        /// Skips null entries and fires each remaining action with the same input, in list order.
        /// </summary>
        private static void FireActions(List<TimecodeInputAction> actions, TimecodeInputEventArgs input)
        {
            if (actions == null || actions.Count == 0)
            {
                return;
            }
            foreach (var action in actions.Where(candidate => candidate != null))
            {
                action.Fire(input);
            }
        }

        /// <summary>
        /// One run of adjacent actions that share a timecode. Lower and Upper are inclusive indexes
        /// with Upper = Lower + Count - 1, so Lower 3 and Count 2 give Upper 4. The indexes refer
        /// to timecodeActions as it stood when the group was built, so every change in registration
        /// clears both groups.
        /// </summary>
        private class TimecodeGroup
        {
            public TimecodeGroup(int lower, int count, Timecode data)
            {
                Lower = lower;
                Count = count;
                Upper = lower + count - 1;
                Data = data;
            }

            public int Lower
            {
                get
                {
                    return lower;
                }
                private set
                {
                    lower = value;
                }
            }

            public int Upper
            {
                get
                {
                    return upper;
                }
                private set
                {
                    upper = value;
                }
            }

            public int Count
            {
                get
                {
                    return count;
                }
                private set
                {
                    count = value;
                }
            }

            public Timecode Data
            {
                get
                {
                    return data;
                }
                private set
                {
                    data = value;
                }
            }

            int lower;
            int upper;
            int count;
            Timecode data;
        }

        public TimecodeInputActionRegistry()
        {
        }

        private readonly object syncRoot = new object();
        /// <summary>
        /// Grouping relies on actions with equal timecode sitting next to each other in ascending
        /// timecode order, which depends on how SortOn orders them.
        /// </summary>
        private List<TimecodeInputAction> timecodeActions = new List<TimecodeInputAction>();
        /// <summary>
        /// Null before any match, after a reset, or when the list start has been reached moving
        /// backward; nextGroup is null past the end.
        /// </summary>
        private TimecodeGroup previousGroup;
        private TimecodeGroup nextGroup;
    }
}
