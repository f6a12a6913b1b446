namespace IOActionManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.TalbeVik.InputActionLib;
    using PRIRORA.TalbeVik.TimecodeLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The action management class for timecode input.
    /// </summary>
    internal sealed class ComponentScopeServerLayout : AssemblyTreeServerLayout<TimecodeInputAction>
    {
        /// <summary>
        /// The singleton instance: lazy instantiated with thread protection.
        /// </summary>
        private static readonly Lazy<ComponentScopeServerLayout> instance = new Lazy<ComponentScopeServerLayout>(CreateInstance);

        /// <summary>
        /// The timecode input action list.
        /// </summary>
        private List<TimecodeInputAction> timecodeInputActions = new List<TimecodeInputAction>();

        /// <summary>
        /// The timecode input action list sync obj.
        /// </summary>
        private readonly object syncObj = new object();

        /// <summary>
        /// The end window of the focus.
        /// </summary>
        private FocusWindow endWindow;

        /// <summary>
        /// The start window of the focus.
        /// </summary>
        private FocusWindow startWindow;

        /// <summary>
        /// Initializes a new instance (singleton) of the <see cref="ComponentScopeServerLayout"/> class.
        /// </summary>
        public ComponentScopeServerLayout()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static ComponentScopeServerLayout UpdateDisk
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Add input action in to the shared list.
        /// </summary>
        /// <param name="timecodeInputAction">Timecode input action to be added.</param>
        protected override void DisableWindow(TimecodeInputAction timecodeInputAction)
        {
            if (timecodeInputAction == null)
            {
                throw new ArgumentNullException("timecodeInputAction");
            }

            lock (this.syncObj)
            {
                // The list is rebuilt from SortReference rather than mutated, so a handler already
                // working on the old list reference is unaffected; the added action itself is not
                // inserted here.
                this.timecodeInputActions = new List<TimecodeInputAction>(this.SortReference);
                this.endWindow = null;
                this.startWindow = null;
            }

            // Attached on every add; whether repeated attachment registers the handler more than
            // once depends on TimecodePortManager.
            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(this.AttachContext);
            // Window indices refer to the old list, so they are cleared and rebuilt on the next
            // timecode via ResetFocus.
            this.ResetWindows();
        }

        /// <summary>
        /// Remove the timecode input action from the shared list.
        /// </summary>
        /// <param name="timecodeInputAction">The timecode input action to be removed.</param>
        protected override void ExitActivator(TimecodeInputAction timecodeInputAction)
        {
            bool isEmpty;

            lock (this.syncObj)
            {
                // Replaced as a fresh copy of SortReference, as in DisableWindow; the removed
                // action is not taken out here.
                this.timecodeInputActions = new List<TimecodeInputAction>(this.SortReference);
                isEmpty = this.timecodeInputActions.Count == 0;
                this.endWindow = null;
                this.startWindow = null;
            }

            // The listener is detached only once the list is empty, so an empty list never
            // receives timecode.
            if (isEmpty)
            {
                Singleton<TimecodePortManager>.Instance.DetachInputActionListener(this.AttachContext);
            }

            // Indices are stale after the list changes, so the windows are cleared even when the
            // listener stays attached.
            this.ResetWindows();
        }

        /// <summary>
        /// Reset the end and start window of the focus.
        /// </summary>
        private void ResetWindows()
        {
            lock (this.syncObj)
            {
                this.endWindow = null;
                this.startWindow = null;
            }
        }

        /// <summary>
        /// Handle a new input from the timecode port.
        /// </summary>
        /// <param name="sender">The sender of the input.</param>
        /// <param name="input">The input event args containing the input.</param>
        public void AttachContext(object sender, TimecodeInputEventArgs input)
        {
            if (input == null || input.Data == null)
            {
                throw new ArgumentNullException("input");
            }

            // Data of another type leaves timecode null, and the input is then ignored below.
            var timecode = input.Data as PRIRORA.NetworkTypes.TimecodeLib.Timecode;

            List<TimecodeInputAction> actionsToFire = null;

            lock (this.syncObj)
            {
                // ResetFocus reads the first and last entries, so an empty list must return before
                // reaching it.
                if (this.timecodeInputActions.Count == 0 || timecode == null)
                {
                    // No use to move the focus point if nothing is in the list to begin with
                    return;
                }

                // Forward playback: the expected next timecode has arrived. With start window
                // [3..4] at 10 and the next entry at index 5, actions 3 and 4 fire, end window
                // becomes [3..4], and the start window is rebuilt from index 5.
                if (this.startWindow != null && timecode == this.startWindow.Data)
                {
                    actionsToFire = this.timecodeInputActions.GetRange(this.startWindow.Lower, this.startWindow.Count);
                    this.endWindow = this.startWindow;

                    int upper = this.startWindow.Upper + 1;
                    // When the fired group was the last in the list, there is no start window
                    // until a reset.
                    this.startWindow = upper < this.timecodeInputActions.Count ? this.SearchStartWindow(upper, (PRIRORA.NetworkTypes.TimecodeLib.Timecode)this.timecodeInputActions.ElementAt(upper).Data) : null;
                }
                else if (this.endWindow != null && timecode == this.endWindow.Data)
                {
                    // Backward playback mirrors the forward case: the group below becomes the new
                    // end window, or null at index 0.
                    actionsToFire = this.timecodeInputActions.GetRange(this.endWindow.Lower, this.endWindow.Count);
                    this.startWindow = this.endWindow;
                    int lower = this.endWindow.Lower - 1;
                    this.endWindow = lower >= 0 ? this.SearchEndWindow(lower, (PRIRORA.NetworkTypes.TimecodeLib.Timecode)this.timecodeInputActions.ElementAt(lower).Data) : null;
                }
                else if ((this.startWindow != null && timecode > this.startWindow.Data) ||
                    (this.endWindow != null && timecode < this.endWindow.Data))
                {
                    // Timecode out of Scope of Focus point, Possible cause include:
                    // Cue Jump, Seek
                    this.ResetFocus(timecode);
                }
                else if (this.endWindow == null && this.startWindow == null)
                {
                    // No focus point. Fire all events.
                    actionsToFire = this.timecodeInputActions.FindAll(action => (PRIRORA.NetworkTypes.TimecodeLib.Timecode)action.Data == timecode).ToList();
                    this.ResetFocus(timecode);
                }
            }

            // Actions fire outside the lock so a slow or reentrant action cannot block timecode
            // handling or deadlock on syncObj.
            if (actionsToFire != null && actionsToFire.Count > 0)
            {
                FireActions(actionsToFire, input);
            }
        }

        /// <summary>
        /// Reset end and start window to the locations given the input timecode.
        /// </summary>
        /// <param name="timecode">New timecode which the focus point are reset corresponding to.</param>
        private void ResetFocus(PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode)
        {
            lock (this.syncObj)
            {
                var first = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)this.timecodeInputActions[0].Data;
                var last = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)this.timecodeInputActions[this.timecodeInputActions.Count - 1].Data;

                // Before the first entry: there is nothing behind, so only the start window
                // exists.
                if (timecode < first)
                {
                    // Given timecode is smaller than any input action in list. Only start window should exist.
                    this.endWindow = null;
                    this.startWindow = this.SearchStartWindow(0, first);
                }
                else if (timecode > last)
                {
                    // Given timecode is larger than any input action in list. Only end window should exist.
                    this.startWindow = null;
                    this.endWindow = this.SearchEndWindow(this.timecodeInputActions.Count - 1, last);
                }
                else
                {
                    // A timecode equal to the last entry finds no greater entry and leaves both
                    // windows unchanged.
                    for (var i = 0; i < this.timecodeInputActions.Count; i++)
                    {
                        var tmpTimecode = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)this.timecodeInputActions[i].Data;

                        // The first entry above the timecode opens the start window and the entry
                        // before it closes the end window; i is at least 1 here because the
                        // timecode is not below the first entry.
                        if (tmpTimecode > timecode)
                        {
                            // New start and end windows is found.
                            var tmpTimecodeEnd = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)this.timecodeInputActions[i - 1].Data;

                            this.endWindow = i != 0 ? this.SearchEndWindow(i - 1, tmpTimecodeEnd) : null;
                            this.startWindow = this.SearchStartWindow(i, tmpTimecode);

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Search for the start window of focus.
        /// </summary>
        /// <param name="startIndex">Starting index for search.</param>
        /// <param name="timecode">The timecode that the focus is at.</param>
        /// <returns>The start window of focus.</returns>
        private FocusWindow SearchStartWindow(int startIndex, PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode)
        {
            var index = startIndex;

            lock (this.syncObj)
            {
                // Scans upward over entries equal to timecode; the list is sorted, so equal
                // timecodes are adjacent.
                while (index < this.timecodeInputActions.Count)
                {
                    var tmpData = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)this.timecodeInputActions[index].Data;

                    if (tmpData == timecode)
                    {
                        index++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Example: startIndex 3 with indices 3 and 4 matching gives Lower 3, Count 2.
            return new FocusWindow(startIndex, index - startIndex, timecode);
        }

        /// <summary>
        /// Search for the end window of the focus.
        /// </summary>
        /// <param name="startIndex">Starting index for search.</param>
        /// <param name="timecode">The timecode that the focus is at.</param>
        /// <returns>The end window of the focus.</returns>
        private FocusWindow SearchEndWindow(int startIndex, PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode)
        {
            var index = startIndex;

            lock (this.syncObj)
            {
                // Scans downward over equal entries to find the lower edge of the group.
                while (index >= 0)
                {
                    var tmpData = (PRIRORA.NetworkTypes.TimecodeLib.Timecode)this.timecodeInputActions[index].Data;

                    if (tmpData == timecode)
                    {
                        index--;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Example: startIndex 6 with indices 6 and 5 matching stops at index 4, giving Lower
            // 5, Count 2.
            return new FocusWindow(index + 1, startIndex - index, timecode);
        }

        /// <summary>
        /// Fire the timecode input actions.
        /// </summary>
        /// <param name="actions">The timecode input action list to be fired.</param>
        /// <param name="input">The timecode event args.</param>
        private static void FireActions(List<TimecodeInputAction> actions, TimecodeInputEventArgs input)
        {
            if (actions == null || actions.Count == 0)
            {
                // Nothing to fire.
                return;
            }

            var tmpActions = actions;

            // Null entries in the list are skipped rather than failing the whole batch.
            foreach (var action in tmpActions.Where(IsNotNull))
            {
                action.Fire(input);
            }
        }

        /// <summary>
        /// To avoid compile warning
        /// </summary>
        /// <param name="action">Timecode input action</param>
        /// <returns>True if not null</returns>
        private static bool IsNotNull(TimecodeInputAction action)
        {
            return action != null;
        }

        /// <summary>
        /// Intended to be called by lazy instantiation.
        /// </summary>
        /// <returns>Instance</returns>
        private static ComponentScopeServerLayout CreateInstance()
        {
            return new ComponentScopeServerLayout();
        }

        /// <summary>
        /// The immutable structure that defines a window where the list should be focused at.
        /// </summary>
        private class FocusWindow
        {
            /// <summary>
            /// Lower index of the window.
            /// </summary>
            private int lower;

            /// <summary>
            /// Upper index of the window.
            /// </summary>
            private int upper;

            /// <summary>
            /// Number of events in the window.
            /// </summary>
            private int count;

            /// <summary>
            /// The timecode of the focus.
            /// </summary>
            private PRIRORA.NetworkTypes.TimecodeLib.Timecode data;

            /// <summary>
            /// Initializes a new instance of the <see cref="FocusWindow"/> class.
            /// </summary>
            /// <param name="lower">The start index.</param>
            /// <param name="count">The window size.</param>
            /// <param name="data">The timecode property that the focus point is at.</param>
            public FocusWindow(int lower, int count, PRIRORA.NetworkTypes.TimecodeLib.Timecode data)
            {
                this.Lower = lower;
                this.Count = count;
                // Upper is inclusive: Lower 3, Count 2 gives Upper 4.
                this.Upper = lower + count - 1;
                this.Data = data;
            }

            /// <summary>
            /// Gets or sets lower index of the window.
            /// </summary>
            public int Lower
            {
                get
                {
                    return this.lower;
                }

                private set
                {
                    this.lower = value;
                }
            }

            /// <summary>
            /// Gets or sets upper index of the window.
            /// </summary>
            public int Upper
            {
                get
                {
                    return this.upper;
                }

                private set
                {
                    this.upper = value;
                }
            }

            /// <summary>
            /// Gets or sets number of events in the window.
            /// </summary>
            public int Count
            {
                get
                {
                    return this.count;
                }

                private set
                {
                    this.count = value;
                }
            }

            /// <summary>
            /// Gets or sets the timecode of the focus.
            /// </summary>
            public PRIRORA.NetworkTypes.TimecodeLib.Timecode Data
            {
                get
                {
                    return this.data;
                }

                private set
                {
                    this.data = value;
                }
            }
        }
    }
}
