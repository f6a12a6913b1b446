using System.Linq;

namespace IOActionManagement
{
    /// <summary>
    /// ActivityContext registers itself as the input action listener and attempts
    /// to find the input action for a particular timecode. If it can't find one
    /// it interpolates by picking one before and after the current timecode.
    /// </summary>
    /// <seealso cref="PRIRORA.UtilsLib.Patterns.ActivatorAttribute{PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction}" />
    internal sealed class ActivityContext : PRIRORA.UtilsLib.Patterns.ActivatorAttribute<PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction>
    {

        #region Fields

        private static readonly System.Lazy<ActivityContext> instance;

        private ActivityContext.TimecodeRange previousRange;
        private ActivityContext.TimecodeRange nextRange;

        private static System.Func<PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction, bool> notNullFilter;
        private static System.Func<ActivityContext> instanceFactory;

        private System.Collections.Generic.List<PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction> cachedActions = new System.Collections.Generic.List<PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction>();

        private readonly object syncRoot = new object();

        #endregion

        #region Constructors

        static ActivityContext()
        {
            // The factory delegate is created once and held in a static field for the Lazy<T>.
            if (instanceFactory == null)
            {
                instanceFactory = new System.Func<ActivityContext>(CreateInstance);
            }
            // Lazy<T> created this way uses thread-safe initialization, so only one
            // ActivityContext is ever built.
            instance = new System.Lazy<ActivityContext>(instanceFactory);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ActivityContext DisconnectBookmark
        {
            get { return instance.Value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes the cached input actions and attaches the timecode listener.
        /// </summary>
        /// <param name="timecodeInputAction">The timecode input action.</param>
        /// <exception cref="System.ArgumentNullException">timecodeInputAction</exception>
        protected override void DisableNode(PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction timecodeInputAction)
        {
            if (timecodeInputAction == null)
            {
                throw new System.ArgumentNullException("timecodeInputAction");
            }

            lock (this.syncRoot)
            {
                // The list is replaced as a whole under the lock, so the callback never sees a
                // partly rebuilt list.
                cachedActions = new System.Collections.Generic.List<PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction>(FindDockingPane);
            }

            // Attach input listener
            PRIRORA.UtilsLib.Singleton<PRIRORA.TalbeVik.TimecodeLib.TimecodePortManager>.Instance
                .AttachInputActionListener(DisableBookmark);

            // Reset cached range
            ResetRanges();
        }

        /// <summary>
        /// Refreshes the cached input actions and detaches the timecode listener
        /// once no input actions are left.
        /// </summary>
        /// <param name="timecodeInputAction">The timecode input action.</param>
        protected override void ChangeMethod(PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction timecodeInputAction)
        {
            bool removed;

            lock (this.syncRoot)
            {
                cachedActions = new System.Collections.Generic.List<PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction>(FindDockingPane);
                // The emptiness check is taken inside the same lock as the rebuild, so it matches
                // the list just built.
                removed = cachedActions.Count == 0;
            }

            // The listener is detached only once no actions remain. Otherwise the callback keeps
            // running on the new list.
            if (removed)
            {
                // Detach input listener
                PRIRORA.UtilsLib.Singleton<PRIRORA.TalbeVik.TimecodeLib.TimecodePortManager>.Instance
                    .DetachInputActionListener(DisableBookmark);
            }

            // Reset cached range
            ResetRanges();
        }

        /// <summary>
        /// Clears the cached previous and next ranges.
        /// </summary>
        private void ResetRanges()
        {
            // The ranges are cleared under the same lock the callback uses, so it never sees one
            // range cleared and the other not.
            lock (this.syncRoot)
            {
                previousRange = null;
                nextRange = null;

                return;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Callback for the input. Fires all input actions linked to the given timecode
        /// when it matches the cached previous or next range. Otherwise the ranges
        /// around the timecode are recalculated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PRIRORA.TalbeVik.InputActionLib.TimecodeInputEventArgs" /> instance containing the timecode.</param>
        public void DisableBookmark(object sender, PRIRORA.TalbeVik.InputActionLib.TimecodeInputEventArgs e)
        {
            if (e == null || e.Data == null)
            {
                // The reported parameter name is "input", not "e".
                throw new System.ArgumentNullException("input");
            }

            System.Collections.Generic.List<PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction> actionsToFire = null;

            // Data that is not a Timecode becomes null here, and the callback then returns without
            // doing anything.
            PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode = e.Data as PRIRORA.NetworkTypes.TimecodeLib.Timecode;

            lock (this.syncRoot)
            {
                // An empty list also protects Interpolate, which reads cachedActions[0] and the
                // last entry without checking.
                if (this.cachedActions.Count == 0 || timecode == (PRIRORA.NetworkTypes.TimecodeLib.Timecode)null)
                {
                    return;
                }

                // If requested timecode is within the last cached range, reuse it
                if (nextRange != null && timecode == nextRange.Data)
                {
                    // GetRange copies the slice while the lock is held. The actions are fired from
                    // the copy after the lock is released.
                    actionsToFire = this.cachedActions.GetRange(nextRange.Lower, nextRange.Count);

                    // Move the range up one, so the next time we don't have to incriment
                    // through a lot of data
                    previousRange = nextRange;
                    int rangeUpper = nextRange.Upper + 1;
                    // The next range begins right after the one just fired. Sorted order means
                    // this is the next later timecode, so a forward play run only ever advances
                    // one group at a time.
                    nextRange = (rangeUpper < cachedActions.Count) ? GetRangeUp(rangeUpper, (PRIRORA.NetworkTypes.TimecodeLib.Timecode)((PRIRORA.TalbeVik.InputActionLib.InputAction)this.cachedActions.ElementAt(rangeUpper)).Data) : null;
                }
                else if (previousRange != null && timecode == previousRange.Data)
                {
                    actionsToFire = this.cachedActions.GetRange(previousRange.Lower, previousRange.Count);

                    // Move the range down one, so the next time we don't have to incriment
                    // through a lot of data
                    nextRange = previousRange;
                    int rangeLower = previousRange.Lower - 1;
                    // Mirror of the forward step: the range before the one just fired becomes the
                    // new previous range.
                    previousRange = (rangeLower >= 0) ? GetRangeDown(rangeLower, (PRIRORA.NetworkTypes.TimecodeLib.Timecode)((PRIRORA.TalbeVik.InputActionLib.InputAction)this.cachedActions.ElementAt(rangeLower)).Data) : null;
                }
                else if (nextRange != null && timecode > nextRange.Data || previousRange != null && timecode < previousRange.Data)
                {
                    Interpolate(timecode);
                }
                else if (previousRange == null && nextRange == null)
                {
                    // No cached ranges yet: fire the exact matches and work out the surrounding ranges
                    actionsToFire = cachedActions.FindAll(action => (PRIRORA.NetworkTypes.TimecodeLib.Timecode)((PRIRORA.TalbeVik.InputActionLib.InputAction)action).Data == timecode).ToList();
                    Interpolate(timecode);
                }
            }

            // Fire all desired input actions
            if (actionsToFire != null && actionsToFire.Count > 0)
            {
                // Fired outside the lock, so action callbacks never run while syncRoot is held.
                FireActions(actionsToFire, e);
            }
        }

        /// <summary>
        /// Pass in a timecode that does not exist in the list. The cleanest option
        /// is to interpolate between two timecodes to get the actions to execute.
        /// </summary>
        /// <param name="timecode">The input timecode.</param>
        private void Interpolate(PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode)
        {
            lock (this.syncRoot)
            {
                // The first and last entries bound the cue list, which is valid only while the
                // list is sorted by timecode.
                PRIRORA.NetworkTypes.TimecodeLib.Timecode low = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)((PRIRORA.TalbeVik.InputActionLib.InputAction)this.cachedActions[0]).Data;
                PRIRORA.NetworkTypes.TimecodeLib.Timecode high = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)((PRIRORA.TalbeVik.InputActionLib.InputAction)this.cachedActions[this.cachedActions.Count - 1]).Data;

                // Check if before
                if (timecode < low)
                {
                    // The timecode lies before every cue, so only a next range exists: the group
                    // at index 0.
                    previousRange = null;
                    nextRange = GetRangeUp(0, low);
                    return;
                }

                // Check if after
                if (timecode > high)
                {
                    // The timecode lies past every cue, so only a previous range exists: the group
                    // ending at the last index.
                    nextRange = null;
                    previousRange = GetRangeDown(this.cachedActions.Count - 1, high);
                    return;
                }

                // If neither, step through the atoms
                for (int i = 0; i < this.cachedActions.Count; i++)
                {
                    var tc = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)((PRIRORA.TalbeVik.InputActionLib.InputAction)this.cachedActions[i]).Data;
                    
                    if (tc > timecode)
                    {
                        var pre = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)((PRIRORA.TalbeVik.InputActionLib.InputAction)this.cachedActions[i - 1]).Data;

                        previousRange = (i == 0) ? null : (GetRangeDown(i - 1, pre));
                        nextRange = (GetRangeUp(i, tc));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Goes up the list until a timecode doesn't match.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="timecode">The timecode.</param>
        /// <returns></returns>
        private TimecodeRange GetRangeUp(int start, PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode)
        {
            int index = start;
            lock (this.syncRoot)
            {
                // Stops at the first entry whose timecode differs, so this relies on cachedActions
                // being sorted by timecode and equal timecodes being adjacent. Example: entries 4,
                // 5 and 6 share the timecode and start is 4, so index ends at 7, which gives Count
                // 3.
                while (index < this.cachedActions.Count && (PRIRORA.NetworkTypes.TimecodeLib.Timecode)((PRIRORA.TalbeVik.InputActionLib.InputAction)this.cachedActions[index]).Data == timecode)
                {
                    ++index;
                }
            }
            return new TimecodeRange(start, index - start, timecode);
        }

        /// <summary>
        /// Gos down the list until a timecode is different.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="timecode">The timecode.</param>
        /// <returns></returns>
        private TimecodeRange GetRangeDown(int start, PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode)
        {
            int index = start;
            lock (this.syncRoot)
            {
                // Walks downward, mirroring GetRangeUp. Example: entries 3, 4 and 5 share the
                // timecode and start is 5, so index ends at 2, which gives Lower 3 and Count 3.
                while (index >= 0 && (PRIRORA.NetworkTypes.TimecodeLib.Timecode)((PRIRORA.TalbeVik.InputActionLib.InputAction)this.cachedActions[index]).Data == timecode)
                {
                    --index;
                }
            }
            // Lower is the last index that matched, because index has already stepped one past the
            // run.
            return new TimecodeRange(index + 1, start - index, timecode);
        }

        /// <summary>
        /// Fires the given input actions.
        /// </summary>
        /// <param name="actions">The input actions.</param>
        /// <param name="e">The timecode event data.</param>
        private static void FireActions(System.Collections.Generic.List<PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction> actions, PRIRORA.TalbeVik.InputActionLib.TimecodeInputEventArgs e)
        {
            if (actions == null || actions.Count == 0)
            {
                return;
            }

            // The filter delegate is created on first use and then reused from the static field,
            // so null entries are skipped.
            foreach (PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction action in actions.Where(notNullFilter == null ? notNullFilter = new System.Func<PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction, bool>(IsNotNull) : notNullFilter))
            {
                action.Fire(e);
            }
        }

        #endregion

        #region Function

        /// <summary>
        /// Determines whether the input action is set.
        /// </summary>
        /// <param name="timecodeInputAction">The timecode input action.</param>
        /// <returns></returns>
        private static bool IsNotNull(PRIRORA.TalbeVik.InputActionLib.TimecodeInputAction timecodeInputAction)
        {
            return timecodeInputAction != null;
        }

        /// <summary>
        /// Create a new instance of <see cref="ActivityContext" />.
        /// </summary>
        /// <returns>A new instance of ActivityContext.</returns>
        private static ActivityContext CreateInstance()
        {
            return new ActivityContext();
        }

        /// <summary>
        /// Range of input actions with matching timecodes.
        /// </summary>
        /// <remarks>
        /// Holds the range's boundaries.
        /// </remarks>
        private class TimecodeRange
        {

            #region Private Variables

            private int lower;
            private int upper;
            private int count;
            private PRIRORA.NetworkTypes.TimecodeLib.Timecode data;
            #endregion
            /// <summary>
            /// Initializes a new instance of the <see cref="TimecodeRange" /> class.
            /// </summary>
            /// <param name="start">The start.</param>
            /// <param name="length">The count.</param>
            /// <param name="timecode">The timecode.</param>
            public TimecodeRange(int start, int length, PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode)
            {
                Lower = start;
                Count = length;
                // Upper is inclusive. A zero length gives Upper = start - 1, so Upper + 1 in the
                // callback then points back at start.
                Upper = start + length - 1;
                Data = timecode;
            }
            #region Properties

            /// <summary>
            /// Gets the lower boundary.
            /// </summary>
            /// <value>The lower boundary.</value>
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

            /// <summary>
            /// Gets the upper boundary.
            /// </summary>
            /// <value>The upper boundary.</value>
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

            /// <summary>
            /// Gets the count.
            /// </summary>
            /// <value>The count.</value>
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

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>The value.</value>
            public PRIRORA.NetworkTypes.TimecodeLib.Timecode Data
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
            #endregion
        }

        #endregion
    }
}
