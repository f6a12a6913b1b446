/*
 * Dispatches incoming timecodes to the registered timecode input actions whose timecode matches,
 * through one lazily created shared instance. When the base type signals a change, SortForm or
 * LoadWindow rebuilds the actions list from QuoteSymbol and attaches or detaches DisposeTemplate
 * as the port manager's input listener. DisposeTemplate caches the runs of equal timecodes just
 * before and after the last input, so stepping forward or backward fires a run without searching;
 * other jumps go through LocateRanges. List and cache state is guarded by syncRoot, and actions
 * fire after it is released.
 */
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

using System;
using System.Collections.Generic;
using System.Linq;


namespace IOActionManagement
{
    internal sealed class DockingPaneSerializerRegistryTree : PluginTypeRegistryTree<TimecodeInputAction>
    {
        /// <summary>
        /// Lazy in its default mode creates the instance once, on first access, even with
        /// concurrent callers.
        /// </summary>
        public static DockingPaneSerializerRegistryTree ProcessNetwork
        {
            get { return instance.Value; }
        }

        public DockingPaneSerializerRegistryTree()
            : base()
        {
        }

        /// <summary>
        /// Any non-null action causes a full rebuild: the list becomes a copy of QuoteSymbol and
        /// both cached runs are dropped, since their indices refer to the old list.
        /// </summary>
        protected override void SortForm(TimecodeInputAction timecodeInputAction)
        {
            if (timecodeInputAction == null)
                throw new ArgumentNullException("timecodeInputAction");

            lock (syncRoot)
            {
                actions = new List<TimecodeInputAction>(QuoteSymbol);
                previousRange = null;
                nextRange = null;
            }

            // Attaching the listener happens outside the lock. The cached neighbours were
            // cleared together with the list swap.
            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(DisposeTemplate);
            // Clears the runs again after attaching, dropping any computed by an input that
            // arrived between the swap and here.
            ResetRanges();
        }

        protected override void LoadWindow(TimecodeInputAction timecodeInputAction)
        {
            bool flag;
            lock (syncRoot)
            {
                actions = new List<TimecodeInputAction>(QuoteSymbol);
                // The emptiness test is taken under the same lock as the swap, so the detach
                // decision matches the list just built.
                flag = actions.Count == 0;
                previousRange = null;
                nextRange = null;
            }

            if (flag)
            {
                Singleton<TimecodePortManager>.Instance.DetachInputActionListener(DisposeTemplate);
            }
            ResetRanges();
        }

        private void ResetRanges()
        {
            lock (syncRoot)
            {
                previousRange = null;
                nextRange = null;
            }
        }

        /// <summary>
        /// Example with timecodes [10,10,20,30,30] and no cached runs: input 20 fires index 2 via
        /// FindAll, then LocateRanges sets previous to run (2,1) and next to run (3,2); a following
        /// 30 equals next, fires indices 3 and 4, makes that run previous, and sets next to null
        /// because index 5 is past the end.
        /// </summary>
        public void DisposeTemplate(object sender, TimecodeInputEventArgs e)
        {
            if (e == null || e.Data == null)
                throw new ArgumentNullException("input");

            Timecode timecode = e.Data as Timecode;

            List<TimecodeInputAction> matches = null;
            lock (syncRoot)
            {
                // The as cast yields null for non-Timecode data, so such input fires nothing.
                if (actions.Count == 0 || timecode == null)
                    return;

                if (nextRange != null && timecode == nextRange.Data)
                {
                    matches = actions.GetRange(nextRange.Lower, nextRange.Count);
                    previousRange = nextRange;
                    int num = nextRange.Upper + 1;
                    nextRange = num < actions.Count ? GetRangeForward(num, actions.ElementAt<TimecodeInputAction>(num).Data) : null;
                }
                else if (previousRange != null && timecode == previousRange.Data)
                {
                    matches = actions.GetRange(previousRange.Lower, previousRange.Count);
                    nextRange = previousRange;
                    int num = previousRange.Lower - 1;
                    previousRange = num >= 0 ? GetRangeBackward(num, actions.ElementAt<TimecodeInputAction>(num).Data) : null;
                }
                else if (nextRange != null && timecode > nextRange.Data || previousRange != null && timecode < previousRange.Data)
                {
                    LocateRanges(timecode);
                }
                else if (previousRange == null && nextRange == null)
                {
                    matches = actions.FindAll(action => (Timecode)action.Data == timecode).ToList();
                    LocateRanges(timecode);
                }
            }
            if (matches != null && matches.Count > 0)
                FireActions(matches, e);
        }

        /// <summary>
        /// Treats the list as ascending by timecode: first and last entries bound it, and the
        /// previous run ends just before the first entry greater than the input. Input equal to the
        /// last timecode finds no greater entry and leaves both runs unchanged. Nested locks from
        /// DisposeTemplate work because Monitor locks are reentrant.
        /// </summary>
        private void LocateRanges(Timecode timecode)
        {
            lock (syncRoot)
            {
                Timecode timecodeFirst = (Timecode)actions[0].Data;
                Timecode timecodeLast = (Timecode)actions[actions.Count - 1].Data;

                if (timecode < timecodeFirst)
                {
                    previousRange = null;
                    nextRange = GetRangeForward(0, timecodeFirst);
                }
                else if (timecode > timecodeLast)
                {
                    nextRange = null;
                    previousRange = GetRangeBackward(actions.Count - 1, timecodeLast);
                }
                else
                {
                    for (int i = 0; i < actions.Count; i++)
                    {
                        Timecode subjectInfo = (Timecode)actions[i].Data;
                        if (subjectInfo > timecode)
                        {
                            Timecode tc = (Timecode)actions[i - 1].Data;
                            previousRange = i != 0 ? GetRangeBackward(i - 1, tc) : null;
                            nextRange = GetRangeForward(i, subjectInfo);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts equal entries from start upward; [10,10,20] from 0 gives Lower 0, Count 2.
        /// </summary>
        private TimecodeRange GetRangeForward(int start, Timecode timecode)
        {
            int i = start;
            lock (syncRoot)
            {
                while (i < actions.Count && (Timecode)actions[i].Data == timecode)
                    ++i;
            }
            return new TimecodeRange(start, i - start, timecode);
        }

        /// <summary>
        /// Scans down from end; [10,20,20] from 2 stops at index 0 and gives Lower 1, Count 2.
        /// </summary>
        private TimecodeRange GetRangeBackward(int end, Timecode timecode)
        {
            int i = end;
            lock (syncRoot)
            {
                while (i >= 0 && (Timecode)actions[i].Data == timecode)
                    --i;
            }
            return new TimecodeRange(i + 1, end - i, timecode);
        }

        /// <summary>
        /// Runs without syncRoot on a list copied by GetRange or FindAll, so Fire holds no lock and
        /// later swaps don't affect it; null entries are skipped.
        /// </summary>
        private static void FireActions(List<TimecodeInputAction> matches, TimecodeInputEventArgs e)
        {
            if (matches == null || matches.Count == 0)
                return;

            foreach (TimecodeInputAction action in matches.Where(a => a != null))
            {
                action.Fire(e);
            }
        }

        /// <summary>
        /// Upper is inclusive: Lower 3, Count 2 gives Upper 4, and DisposeTemplate steps to Upper +
        /// 1 or Lower - 1.
        /// </summary>
        private class TimecodeRange
        {
            public TimecodeRange(int lower, int count, Timecode data)
            {
                Lower = lower;
                Count = count;
                Upper = lower + count - 1;
                Data = data;
            }

            public int Lower { get; private set; }
            public int Upper { get; private set; }
            public int Count { get; private set; }
            public Timecode Data { get; private set; }
        }

        private static readonly Lazy<DockingPaneSerializerRegistryTree> instance = new Lazy<DockingPaneSerializerRegistryTree>(
            () => new DockingPaneSerializerRegistryTree());

        /// <summary>
        /// Null after any rebuild, which sends the next input down the full-search path.
        /// </summary>
        private TimecodeRange previousRange;
        private TimecodeRange nextRange;

        private List<TimecodeInputAction> actions = new List<TimecodeInputAction>();
        private readonly object syncRoot = new object();
    }
}
