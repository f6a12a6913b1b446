/*
 * Makes a group of switch functions act like radio buttons, so that at most one LED shows On. The
 * constructor routes each function's input to InputChanged. It then fixes the initial LEDs: the
 * first function found On stays On, later On functions are turned Off, and the first function is
 * lit if none was On. On each input the callback runs first and may cancel. On a Press or On
 * input, the other lit or unknown functions are sent Off and the pressed one is sent On.
 */
namespace PRIRORA.NetworkAdapterSetup
{
    #region #using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    #endregion #using Directives

    /// <summary>
    ///     A grouping of event switches where if one is turned on, all the rest are turned off.
    /// </summary>
    public class GroupedEventSwitch
    {
        /// <summary>
        /// Runs before any LED change on each input and may set Cancel to stop it; it may be null.
        /// </summary>
        private readonly Action<GroupedEventSwitch, GroupedEventSwitchArgs> m_inputAction;
        private readonly IEnumerable<EventSwitchAssignerFunction> m_functions;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="inputAction">the action to invoke when an input value is received</param>
        /// <param name="functions">the group of functions</param>
        public GroupedEventSwitch(
            Action<GroupedEventSwitch, GroupedEventSwitchArgs> inputAction,
            IEnumerable<EventSwitchAssignerFunction> functions)
        {
            m_inputAction = inputAction;
            m_functions = functions;

            // Records whether an On function has already been found, so that only the first one is
            // kept On.
            LedStatus onStatus = LedStatus.Off;
            EventSwitchAssignerFunction functionOn = null;
            foreach (EventSwitchAssignerFunction function in m_functions)
            {
                function.InputAction = InputChanged;
                LedValueEventArgs valueMaybeNull = function.LastDisplayedValue as LedValueEventArgs;
                if (valueMaybeNull == null)
                {
                    // A function with no LED value, or one of another type, is put into a known
                    // Off state. If it is later chosen as the fallback, it then receives On.
                    function.SendToDisplays(LedValueEventArgs.Off);
                }
                else
                {
                    LedValueEventArgs value = valueMaybeNull;
                    if (onStatus == LedStatus.Off)
                    {
                        if (value.LedStatus == LedStatus.On)
                        {
                            onStatus = value.LedStatus;
                            functionOn = function;
                        }
                    }
                    else
                    {
                        if (value.LedStatus == LedStatus.On)
                        {
                            // This is a second or later function showing On. For example, with
                            // LEDs Off, On, On, the second stays On and the third is turned Off
                            // here.
                            function.SendToDisplays(LedValueEventArgs.Off);
                        }
                    }
                }
            }

            if (functionOn == null)
            {
                // No function was On, so the first one in the sequence is lit. If the sequence is
                // empty, nothing is sent.
                functionOn = m_functions.FirstOrDefault();
                if (functionOn != null)
                {
                    functionOn.SendToDisplays(LedValueEventArgs.On);
                }
            }
        }

        private void InputChanged(EventSwitchAssignerFunction function, SwitchValueEventArgs args)
        {
            GroupedEventSwitchArgs eventsArgs = new GroupedEventSwitchArgs(function, args);
            // The callback sees the raw switch args before any LEDs move, so setting Cancel leaves
            // every LED unchanged.
            m_inputAction?.Invoke(this, eventsArgs);
            if (eventsArgs.Cancel)
            {
                return; // canceled event
            }

            // Only Press and On inputs move the selection; other switch events are passed to
            // the callback but change no LED.
            if (args.SwitchValue == SwitchEventType.Press || args.SwitchValue == SwitchEventType.On)
            {
                foreach (EventSwitchAssignerFunction otherFunction in m_functions)
                {
                    if (otherFunction != function)
                    {
                        LedValueEventArgs valueMaybeNull = otherFunction.LastDisplayedValue as LedValueEventArgs;
                        // Functions already showing Off are skipped. Those with no LED value are
                        // sent Off too, so that every other function ends in a known state.
                        if (valueMaybeNull == null || valueMaybeNull.LedStatus == LedStatus.On)
                        {
                            otherFunction.SendToDisplays(LedValueEventArgs.Off);
                        }
                    }
                }

                // This is sent even if the function was already On, so the pressed switch always
                // ends lit.
                function.SendToDisplays(LedValueEventArgs.On);
            }
        }
    }
}
