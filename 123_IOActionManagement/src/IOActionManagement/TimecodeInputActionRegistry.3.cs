/*
 * Fires timecode input actions whose timecode equals an incoming timecode. On each registration or
 * removal it copies the base class's sorted actions into its own list and clears its cached
 * groups. It also attaches or detaches OnTimecodeInput with the TimecodePortManager singleton.
 * OnTimecodeInput chooses the actions under its lock: it steps between two cached runs of equal
 * timecodes next to the last match, or searches the whole list otherwise. It fires them after the
 * lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    internal sealed class TimecodeInputActionRegistry : InputActionRegistry<TimecodeInputAction>
    {
        /// <summary>
        /// A run of adjacent entries in sortedActions that share one timecode; for example, lower 1
        /// and count 2 give Upper 1 + 2 - 1 = 2.
        /// </summary>
        private class ActionGroup
        {
            private int lower;

            private int upper;

            private int count;

            private Timecode data;

            public ActionGroup(int lower, int count, Timecode data)
            {
                Lower = lower;
                Count = count;
                Upper = lower + count - 1;
                Data = data;
            }

            public int Lower
            {
                get => lower;
                private set => lower = value;
            }

            public int Upper
            {
                get => upper;
                private set => upper = value;
            }

            public int Count
            {
                get => count;
                private set => count = value;
            }

            public Timecode Data
            {
                get => data;
                private set => data = value;
            }
        }

        /// <summary>
        /// The runs just below and just above the last matched timecode, so inputs in order can
        /// move between neighbouring runs without scanning the list.
        /// </summary>
        private ActionGroup lowerGroup;
        private ActionGroup upperGroup;

        /// <summary>
        /// A copy of the base class's sorted actions, replaced on each change and guarded by this
        /// class's own syncRoot, which is separate from the base lock.
        /// </summary>
        private List<TimecodeInputAction> sortedActions = new List<TimecodeInputAction>();
        private readonly object syncRoot = new object();

        public TimecodeInputActionRegistry()
        {
        }

        private static readonly Lazy<TimecodeInputActionRegistry> instance = new Lazy<TimecodeInputActionRegistry>(() => new TimecodeInputActionRegistry());

        public static TimecodeInputActionRegistry Instance => instance.Value;

        // Other

        protected override void OnRegistered(TimecodeInputAction timecodeInputAction)
        {
            if (timecodeInputAction == null)
            {
                throw new System.ArgumentNullException("timecodeInputAction");
            }

            lock (syncRoot)
            {
                // The list is replaced rather than edited, so ResetGroups must follow, because
                // cached group indices refer to the old list.
                sortedActions = new List<TimecodeInputAction>(Actions);
            }

            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(OnTimecodeInput);
            ResetGroups();
        }

        protected override void OnUnregistered(TimecodeInputAction timecodeInputAction)
        {
            bool flag;
            lock (syncRoot)
            {
                sortedActions = new List<TimecodeInputAction>(Actions);
                flag = sortedActions.Count == 0;
            }

            // The listener is detached only when the last action has been removed.
            if (flag)
            {
                Singleton<TimecodePortManager>.Instance.DetachInputActionListener(OnTimecodeInput);
            }

            ResetGroups();
        }

        private void ResetGroups()
        {
            lock (syncRoot)
            {
                lowerGroup = null;
                upperGroup = null;
            }
        }

        // Public Methods

        public void OnTimecodeInput(object sender, TimecodeInputEventArgs input)
        {
            // A null input or null Data throws; Data that is not a Timecode returns without firing
            // anything.
            if (input == null || input.Data == null)
            {
                throw new System.ArgumentNullException("input");
            }
            Timecode timecode = input.Data as Timecode;
            List<TimecodeInputAction> actionsToFire = null;
            lock (syncRoot)
            {
                if (sortedActions.Count == 0 || timecode == null)
                {
                    return;
                }
                // Forward step: the run above matches, so its actions fire and it becomes the
                // lower group. The run starting after its Upper becomes the upper group, or null
                // at the end of the list.
                if (upperGroup != null && timecode == upperGroup.Data)
                {
                    actionsToFire = sortedActions.GetRange(upperGroup.Lower, upperGroup.Count);
                    lowerGroup = upperGroup;
                    var n = upperGroup.Upper + 1;
                    upperGroup = n < sortedActions.Count ? FindGroupUpward(n, (Timecode)sortedActions.ElementAt(n).Data) : null;
                }
                else if (lowerGroup != null && timecode == lowerGroup.Data)
                {
                    actionsToFire = sortedActions.GetRange(lowerGroup.Lower, lowerGroup.Count);
                    upperGroup = lowerGroup;
                    var n = lowerGroup.Lower - 1;
                    lowerGroup = n >= 0 ? FindGroupDownward(n, (Timecode)sortedActions.ElementAt(n).Data) : null;
                }
                else if ((upperGroup != null && timecode > upperGroup.Data) || (lowerGroup != null && timecode < lowerGroup.Data) || (lowerGroup == null && upperGroup == null))
                {
                    actionsToFire = sortedActions.FindAll(action => (Timecode)action.Data == timecode).ToList();
                    LocateGroups(timecode);
                }
            }
            // Actions fire outside the lock, so handlers run without holding syncRoot.
            if (actionsToFire != null && actionsToFire.Count > 0)
            {
                FireActions(actionsToFire, input);
            }
        }

        /// <summary>
        /// Example with timecodes A, B, B, C in ascending order and input B: the loop stops at n =
        /// 3 because C is greater. Searching down from index 2 gives Lower 1 and Count 2, and
        /// searching up from 3 gives a one-entry run of C. A following input C then fires index 3,
        /// and the upper group becomes null because index 4 is past the end.
        /// </summary>
        private void LocateGroups(Timecode timecode)
        {
            lock (syncRoot)
            {
                Timecode first = (Timecode)sortedActions[0].Data;
                Timecode last = (Timecode)sortedActions[sortedActions.Count - 1].Data;
                if (timecode < first)
                {
                    lowerGroup = null;
                    upperGroup = FindGroupUpward(0, first);
                }
                else
                {
                    if (timecode > last)
                    {
                        upperGroup = null;
                        lowerGroup = FindGroupDownward(sortedActions.Count - 1, last);
                        return;
                    }
                    for (int n = 0; n < sortedActions.Count; n++)
                    {
                        Timecode current = (Timecode)sortedActions[n].Data;
                        if (current > timecode)
                        {
                            Timecode previous = (Timecode)sortedActions[n - 1].Data;
                            lowerGroup = n != 0 ? FindGroupDownward(n - 1, previous) : null;
                            upperGroup = FindGroupUpward(n, current);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts forward while timecodes stay equal and stops at the end of the list; the count is
        /// j - start.
        /// </summary>
        private ActionGroup FindGroupUpward(int start, Timecode timecode)
        {
            int j = start;
            lock (syncRoot)
            {
                while (j < sortedActions.Count && (Timecode)sortedActions[j].Data == timecode)
                {
                    j++;
                }
            }
            return new ActionGroup(start, j - start, timecode);
        }

        /// <summary>
        /// Walks backward while timecodes stay equal; for example, start 2 stopping at j 0 gives
        /// Lower 1 and Count 2.
        /// </summary>
        private ActionGroup FindGroupDownward(int start, Timecode timecode)
        {
            int j = start;
            lock (syncRoot)
            {
                while (j >= 0 && (Timecode)sortedActions[j].Data == timecode)
                {
                    j--;
                }
            }
            return new ActionGroup(j + 1, start - j, timecode);
        }

        private static void FireActions(List<TimecodeInputAction> actions, TimecodeInputEventArgs input)
        {
            if (actions == null || actions.Count == 0)
            {
                return;
            }
            // Null entries are skipped, and each remaining action fires with the original input.
            foreach (TimecodeInputAction current in actions.Where(action => action != null))
            {
                current.Fire(input);
            }
        }
    }
}
