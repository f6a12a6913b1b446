/*
 * Keeps a private copy of the registered timecode input actions and, while any are registered,
 * listens to the TimecodePortManager for timecodes. It fires every action whose Data equals the
 * incoming timecode. To avoid scanning the whole list each time, it keeps a cursor of two
 * ActionRange groups: previousRange, the run of equal timecodes just behind the position, and
 * nextRange, the run expected next. A match on either group fires it and moves the cursor by one
 * group. A jump outside the cursor falls back to a full scan followed by SeekRanges. Changes to
 * the registration refresh the copy and clear the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Records timecode input actions and fires them as matching timecodes arrive.
    /// </summary>
    internal sealed class QueueServiceMemoryResolver : ToolboxEditorMemoryResolver<TimecodeInputAction>
    {

        #region Constructors

        public QueueServiceMemoryResolver()
        {
        }

        #endregion

        #region Static

        private static readonly Lazy<QueueServiceMemoryResolver> instance =
            new Lazy<QueueServiceMemoryResolver>(() => new QueueServiceMemoryResolver());

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        public static QueueServiceMemoryResolver SaveView
        {
            get { return instance.Value; }
        }

        #endregion

        #region Fields

        private readonly object syncRoot = new object();
        /// <summary>
        /// Snapshot of the base registry's list, replaced rather than edited on each registration
        /// change. The range logic relies on equal timecodes being adjacent and in ascending order
        /// in this list.
        /// </summary>
        private List<TimecodeInputAction> actions = new List<TimecodeInputAction>();
        /// <summary>
        /// Cursor around the last known position. When both ranges are null, no position is known
        /// and the next timecode takes the full-scan path.
        /// </summary>
        private ActionRange previousRange;
        private ActionRange nextRange;

        #endregion

        #region Methods

        protected override void JoinVector(TimecodeInputAction timecodeInputAction)
        {
            if (timecodeInputAction == null)
                throw new ArgumentNullException("timecodeInputAction");

            lock (syncRoot)
            {
                // This runs after the base has added the action under its own lock, so
                // RebuildControl already includes it.
                actions = new List<TimecodeInputAction>(RebuildControl);
            }
            // The listener is attached on every registration. Detaching happens only when the list
            // becomes empty.
            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(DisposeSelection);

            ResetRanges();
        }

        protected override void ListConnection(TimecodeInputAction timecodeInputAction)
        {
            bool isEmpty;
            lock (syncRoot)
            {
                actions = new List<TimecodeInputAction>(RebuildControl);
                isEmpty = actions.Count == 0;
            }
            // The listener is detached only once no actions remain, so it stays in place for the
            // others.
            if (isEmpty) Singleton<TimecodePortManager>.Instance.DetachInputActionListener(DisposeSelection);
            ResetRanges();
        }

        /// <summary>
        /// Clearing both ranges sends the next timecode down the full-scan branch, because the old
        /// indices may not fit the refreshed list.
        /// </summary>
        private void ResetRanges()
        {
            lock (syncRoot)
            {
                previousRange = null;
                nextRange = null;
            }
        }


        /// <summary>
        /// Throws on null input or null data and ignores data that is not a Timecode. It decides
        /// what to fire while holding the lock, then fires after releasing it, so action handlers
        /// run without syncRoot held.
        /// </summary>
        public void DisposeSelection(object sender, TimecodeInputEventArgs input)
        {
            if (input == null || input.Data == null)
                throw new ArgumentNullException("input");
            var timecode = input.Data as Timecode;
            List<TimecodeInputAction> actionsToFire = null;
            lock (syncRoot)
            {
                if (actions.Count == 0 || timecode == null)
                    return;
                // Forward step, where the expected group arrived. With Data [10,10,20,30] and
                // nextRange at lower 2, count 1, timecode 20 fires index 2. That group becomes
                // previousRange, and FindUpperRange(3,30) gives a nextRange of lower 3, count 1.
                if (nextRange != null && timecode == nextRange.Data)
                {
                    actionsToFire = actions.GetRange(nextRange.Lower, nextRange.Count);
                    previousRange = nextRange;
                    var nextIndex = nextRange.Upper + 1;
                    nextRange = nextIndex < actions.Count ? FindUpperRange(nextIndex, actions.ElementAt(nextIndex).Data) : null;
                }
                else if (previousRange != null && timecode == previousRange.Data)
                {
                    // Backward step, for example when the same timecode arrives again: the group
                    // behind is fired and becomes nextRange, and the run just before it becomes
                    // previousRange. If none exists, previousRange becomes null.
                    actionsToFire = actions.GetRange(previousRange.Lower, previousRange.Count);
                    nextRange = previousRange;
                    var previousIndex = previousRange.Lower - 1;
                    previousRange = previousIndex >= 0 ? FindLowerRange(previousIndex, actions.ElementAt(previousIndex).Data) : null;
                }
                else if ((nextRange != null && timecode > nextRange.Data) ||
                         (previousRange != null && timecode < previousRange.Data) ||
                         (previousRange == null && nextRange == null))
                {
                    // The timecode jumped past the cursor, or no cursor exists yet: scan every
                    // action for an equal timecode, then reposition. A timecode strictly between
                    // previousRange and nextRange matches no branch and fires nothing.
                    actionsToFire = actions.FindAll(action => action.Data == timecode).ToList();
                    SeekRanges(timecode);
                }
            }
            if (actionsToFire != null && actionsToFire.Count > 0)
                FireActions(actionsToFire, input);
        }

        /// <summary>
        /// Places the cursor around a timecode and requires a non-empty list. Before the first
        /// action, only nextRange is set. After the last, only previousRange is set. Otherwise, the
        /// first action greater than the timecode starts nextRange, and the run just before it
        /// becomes previousRange.
        /// </summary>
        private void SeekRanges(Timecode timecode)
        {
            lock (syncRoot)
            {
                var first = actions[0].Data;
                var last = actions[actions.Count - 1].Data;
                if (timecode < first)
                {
                    previousRange = null;
                    nextRange = FindUpperRange(0, first);
                }
                else if (timecode > last)
                {
                    nextRange = null;
                    previousRange = FindLowerRange(actions.Count - 1, last);
                }
                else
                {
                    // The first element can't be greater here, because the timecode is at least
                    // the first, so index - 1 is valid whenever it is read. For [10,10,20,30] and
                    // timecode 15, the loop stops at index 2, giving previousRange lower 0, count
                    // 2, and nextRange lower 2, count 1.
                    for (var index = 0; index < actions.Count; index++)
                    {
                        var current = actions[index].Data;
                        if (current > timecode)
                        {
                            var previous = actions[index - 1].Data;
                            previousRange = index != 0 ? FindLowerRange(index - 1, previous) : null;
                            nextRange      = FindUpperRange(index, current);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks forward from startIndex while Data equals the timecode. In [10,10,20], starting at
        /// 0, the walk stops at 2 and yields lower 0, count 2.
        /// </summary>
        private ActionRange FindUpperRange(int startIndex, Timecode timecode)
        {
            var index = startIndex;
            lock (syncRoot)
            {
                while (index < actions.Count && actions[index].Data == timecode)
                {
                    index++;
                }
            }
            return new ActionRange(startIndex, index - startIndex, timecode);
        }

        /// <summary>
        /// Walks backward while Data matches. In [10,10,20], starting at 1, the index reaches -1,
        /// which yields lower 0 and count 2.
        /// </summary>
        private ActionRange FindLowerRange(int startIndex, Timecode timecode)
        {
            var index = startIndex;
            lock (syncRoot)
            {
                while (index >= 0 && actions[index].Data == timecode)
                {
                    index--;
                }
            }
            return new ActionRange(index + 1, startIndex - index, timecode);
        }

        private static void FireActions(List<TimecodeInputAction> actionsToFire, TimecodeInputEventArgs input)
        {
            if (actionsToFire == null || actionsToFire.Count == 0)
                return;
            foreach (var action in actionsToFire.Where(action => action != null))
            {
                action.Fire(input);
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// A run of adjacent actions that share one timecode, with inclusive bounds.
        /// </summary>
        private class ActionRange
        {

            public ActionRange(int lower, int count, Timecode data)
            {
                this.Lower = lower;
                this.Count = count;
                // The upper bound is inclusive: lower 2 with count 1 gives upper 2.
                this.Upper = lower + count - 1;
                this.Data  = data;
            }

            public int Lower { get; private set; }
            public int Upper { get; private set; }
            public int Count { get; private set; }
            public Timecode Data { get; private set; }
        }

        #endregion

    }
}
