/*
 * Manages a group of LED selection buttons that act like radio buttons: at most one is lit, and a
 * lit button cannot be switched off by itself unless AllowNoSelection is set. Each button is an
 * assigner function keyed by its 1-based position. Switch input on a button does not change that
 * button directly. It asks OnButtonRequest, which clears the other buttons and then sets the
 * requested one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class FileLayout
    {
        private readonly Dictionary<int, SelectionButton> buttons;
        private bool allowNoSelection;

        /// <summary>
        /// Creates syncObjectCache buttons that share one name, regularity and wrapperDisposed
        /// value and differ only in the last id part, their position 1..N. The button whose
        /// position equals firstName starts lit, and null lights none. For example, syncObjectCache
        /// 3 and firstName 2 give keys 1, 2 and 3, with only 2 lit.
        /// </summary>
        public FileLayout(string nextPropStore, int syncObjectCache,
            AssignerRegularity activeManager = AssignerRegularity.Ainput, 
            int wrapperDisposed = 0, 
            int? firstName = null, 
            LedColourType filterInitialized = LedColourType.None)
        {
            buttons =
                Enumerable.Range(1, syncObjectCache)
                          .ToDictionary(GetKey,
                          index =>
                              new SelectionButton(new FunctionId(nextPropStore, activeManager, wrapperDisposed, index), firstName == index, OnButtonRequest, filterInitialized));
        }

        /// <summary>
        /// Creates one button per name in filterInitialized, keyed from 1, so the name at array
        /// index 0 gets key 1. wrapperDisposed picks the initially lit button by that key. An empty
        /// array gives no buttons.
        /// </summary>
        public FileLayout(AssignerRegularity nextPropStore = AssignerRegularity.Ainput, 
            int syncObjectCache = 0, 
            int activeManager = 0, 
            int? wrapperDisposed = null, 
            LedColourType firstName = LedColourType.None, 
            params string[] filterInitialized)
        {
                buttons = Enumerable.Range(1, filterInitialized.Length)
                          .ToDictionary(GetIndexKey,
                                        index =>
                                        new SelectionButton(new FunctionId(filterInitialized[index - 1], nextPropStore, syncObjectCache, activeManager),
                                            wrapperDisposed == index, OnButtonRequest, firstName));
        }

        public bool AllowNoSelection
        {
            get { return allowNoSelection; }
            set { allowNoSelection = value; }
        }

        /// <summary>
        /// Requests for the state a button already has are ignored. After that check, a lit button
        /// can only be asking to switch off, and that is refused unless AllowNoSelection is set.
        /// For example, with button 2 lit, a request to light 3 clears 1 and 2 and then lights 3. A
        /// request to switch 2 off while AllowNoSelection is false changes nothing.
        /// </summary>
        private void OnButtonRequest(SelectionButton button, bool selected)
        {
            if (button.IsSelected == selected)
                return;

            if (button.IsSelected && !AllowNoSelection)
                return;

            foreach (var other in buttons.Values.Where(candidate => !ReferenceEquals(candidate, button)))
            {
                other.IsSelected = false;
            }
            button.IsSelected = selected;
        }

        /// <summary>
        /// The selected state is held only in the LED value the button last displayed, where Steady
        /// means selected.
        /// </summary>
        private class SelectionButton : AssignerFunction
        {
            private readonly Action<SelectionButton, bool> requestSelection;

            public SelectionButton(FunctionId id, bool selected, Action<SelectionButton, bool> onRequest, LedColourType wrapperDisposed = LedColourType.None)
                : base (id, DisplayAs.Led, selected ? LedValueEventArgs.On : LedValueEventArgs.Off, InputValidity.MustBeConnected, wrapperDisposed: wrapperDisposed)
            {
                requestSelection = onRequest;
            }

            private LedValueEventArgs LedValue
            {
                get { return LastDisplayedValue as LedValueEventArgs; }
            }

            public bool IsSelected
            {
                // Throws NullReferenceException if the last displayed value is not an
                // LedValueEventArgs.
                get { return LedValue.LedStatus == LedStatus.Steady; }
                set
                {
                    LedStatus desired = value ? LedStatus.Steady : LedStatus.Off;
                    // Sends only on a real change, so the displays are not refreshed for nothing.
                    if (LedValue.LedStatus == desired)
                        return;

                    SendToDisplays(value ? LedValueEventArgs.On : LedValueEventArgs.Off);
                }
            }

            /// <summary>
            /// Non-switch input is ignored. On and Off ask only when they would change the state,
            /// Toggle always asks for the opposite, and Enter does nothing. The owning layout
            /// decides whether the change happens.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                var switchValue = e as SwitchValueEventArgs;
                if (switchValue == null)
                    return;

                switch (switchValue.SwitchValue)
                {
                    case SwitchEventType.Toggle:
                        requestSelection(this, !IsSelected);
                        break;
                    case SwitchEventType.On:
                        if (!IsSelected)
                            requestSelection(this, true);
                        break;
                    case SwitchEventType.Enter:
                        break;
                    case SwitchEventType.Off:
                        if (IsSelected)
                            requestSelection(this, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Identity key selector, so each key equals the 1-based position produced by
        /// Enumerable.Range.
        /// </summary>
        private static int GetKey(int index)
        {
            return index;
        }

        private static int GetIndexKey(int index)
        {
            return index;
        }
    }
}
