/*
 * Provides a generate switch that runs one of two caller-supplied actions in response to switch
 * input. On runs the first action and Off the second, while Press toggles using the LED status
 * last shown, so a momentary button alternates between them. Input events that are not switch
 * events are ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    ///     A generate switch that invokes one action when switched on and another when switched off.
    /// </summary>
    class MenuTree : DisableableAssignerFunction
    {
        private static readonly string[] childSession = { "Gen", "Generate" };
        private readonly Action addressMap;
        private readonly Action lineLength;

        /// <summary>
        /// nodeLength runs on switch-on and nextReason on switch-off; the function takes no input
        /// and only shows output.
        /// </summary>
        public MenuTree(string queryHeader,
            AssignerRegularity currentKeywords, int firstUserData, int timerMap,
            Action nodeLength, Action nextReason)
            : base(queryHeader, currentKeywords,
                firstUserData, timerMap, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off,
                InputValidity.InputInvalid,
                OutputValidity.OutputValid)
        {
            AddLegends(childSession);
            addressMap = nodeLength;
            lineLength = nextReason;
        }

        /// <summary>
        /// LED status last displayed; Off when nothing has been shown or the value was not an LED
        /// value.
        /// </summary>
        public LedStatus SaveSelection
        {
            get
            {
                var v = LastDisplayedValue as LedValueEventArgs;
                return v?.LedStatus ?? LedStatus.Off;
            }
        }

        /// <summary>
        /// Switch event types other than On, Off and Press do nothing.
        /// </summary>
        protected override void Input(ValueEventArgs @event)
        {
            SwitchValueEventArgs switchEvent = @event as SwitchValueEventArgs;
            if (switchEvent != null)
            {
                if (switchEvent.SwitchValue == SwitchEventType.On)
                {
                    addressMap();
                }
                else if (switchEvent.SwitchValue == SwitchEventType.Off)
                {
                    lineLength();
                }
                else if (switchEvent.SwitchValue == SwitchEventType.Press)
                {
                    // This is a pulse so toggle based on the last known state.
                    if (this.SaveSelection == LedStatus.Off)
                    {
                        addressMap();
                    }
                    else
                    {
                        lineLength();
                    }
                }
            }
        }
    }
}
