/*
 * Makes a set of switch functions behave as a radio group in which at most one shows a pulsed LED,
 * the current selection. The constructor routes every function's input to OnSwitchInput, reduces
 * the existing LED states to one pulsed choice, and reports that choice to the selection handler.
 * Each later switch event goes to the handler first; unless the handler sets Cancel, a touch or
 * release moves the pulse to the pressed function.
 */
namespace PRIRORA.ConnectivityDiscoveryLib
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    #endregion

    public class ReferenceInvoker
    {
        #region Field Declarations

        /// <summary>
        /// May be null; every call site checks for null before invoking it.
        /// </summary>
        private readonly Action<ReferenceInvoker, DomainOptions> selectionHandler;
        private readonly IEnumerable<EventSwitchAssignerFunction> switchFunctions;

        #endregion

        #region Constructors

        public ReferenceInvoker(Action<ReferenceInvoker, DomainOptions> queryID,
                                          IEnumerable<EventSwitchAssignerFunction> activeFont)
        {
            this.selectionHandler = queryID;
            this.switchFunctions = activeFont;

            // This only ever changes to LitPulsed, so it records whether a pulsed function has
            // already been kept.
            var lastLedStatus = LedStatus.Off;
            EventSwitchAssignerFunction litFunction = null;
            foreach (var function in this.switchFunctions)
            {
                function.InputAction = (theFunction, eventArgs) => OnSwitchInput(theFunction, eventArgs);
                var ledArgs = function.LastDisplayedValue as LedValueEventArgs;
                if (ledArgs == null)
                {
                    // A function whose last displayed value is not LED data, or that has none yet,
                    // is forced Off.
                    function.SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.None, LedColourType.None));
                }
                else
                {
                    if (lastLedStatus == LedStatus.LitPulsed)
                    {
                        // The first pulsed function wins. For example, if B and C are both pulsed,
                        // B stays selected and C is turned Off.
                        if (ledArgs.LedStatus == LedStatus.LitPulsed)
                            function.SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.None, LedColourType.None));
                    }
                    else
                    {
                        if (ledArgs.LedStatus == LedStatus.LitPulsed)
                        {
                            lastLedStatus = ledArgs.LedStatus;
                            litFunction = function;
                        }
                    }
                }
            }
            if (litFunction == null)
            {
                // If no function is pulsed, the first one is selected. For an empty collection
                // litFunction stays null, and the handler receives a null SwitchFunction.
                litFunction = this.switchFunctions.FirstOrDefault();
                if (litFunction != null)
                    litFunction.SendToDisplays(new LedValueEventArgs(LedStatus.LitPulsed, LedColourType.None, LedColourType.None));
            }
            // This is reported as a Touch, and a Cancel set by the handler here has no effect.
            var args = new DomainOptions(litFunction, new SwitchValueEventArgs(SwitchEventType.Touch));

            if (this.selectionHandler != null)
            {
                this.selectionHandler(this, args);
            }
        }

        #endregion

        #region Methods

        private void OnSwitchInput(EventSwitchAssignerFunction switchFunction, SwitchValueEventArgs switchArgs)
        {
            var args = new DomainOptions(switchFunction, switchArgs);

            if (this.selectionHandler != null)
            {
                this.selectionHandler(this, args);
            }

            if (args.Cancel)
            {
                return;
            }

            // Other event types still reach the handler but leave all LEDs unchanged.
            if (switchArgs.SwitchValue == SwitchEventType.Release || switchArgs.SwitchValue == SwitchEventType.Touch)
            {
                foreach (var function in this.switchFunctions)
                {
                    if (function != switchFunction)
                    {
                        var ledArgs = function.LastDisplayedValue as LedValueEventArgs;
                        // Functions showing some other LED state are left alone; only the previous
                        // pulse or non-LED values are cleared.
                        if (ledArgs == null || ledArgs.LedStatus == LedStatus.LitPulsed)
                        {
                            function.SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.None, LedColourType.None));
                        }
                    }
                }
                switchFunction.SendToDisplays(new LedValueEventArgs(LedStatus.LitPulsed, LedColourType.None, LedColourType.None));

            }
        }

        #endregion
    }
}
