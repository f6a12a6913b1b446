using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Given a pair of control surface switches (e.g. options up and options down buttons), convert them into a single scroll
    ///   function.
    /// The original switches are assigned to controls owned by this adaptor; each scroll step presses and releases the up or down switch.
    /// Input validity of the scroll function follows the two switches: it is valid if either switch accepts input.
    /// </summary>
    public class SwitchesToScroll
    {
        readonly SwitchControl upSwitch, downSwitch;
        readonly ScrollFunction scrollFunction;
        readonly SwitchControl colourFromSwitch;

        /// <summary>Convert a pair of Click-Action Switches (e.g. options up and options down buttons) into a single scroll function</summary>
        /// <param name="upOriginalSwitchFunctionId"></param>
        /// <param name="downOriginalSwitchFunctionId"></param>
        /// <param name="scrollFunctionName">Name given to the scrolling version of the two original functions</param>
        /// <param name="scrollFunctionLegends"></param> 
        /// <param name="baseColour">If no value given for this, Switch for up is used first, or, if that doesn't exist, the down switch is used</param>
        /// <param name="scrollRateLimitThresholdMs">0=no limit, otherwise the milliseconds gap between actions (steps of scroll)</param>
        public SwitchesToScroll(FunctionId upOriginalSwitchFunctionId, FunctionId downOriginalSwitchFunctionId,
            string scrollFunctionName, string[] scrollFunctionLegends,
            LedColourType? baseColour = null,
            ulong scrollRateLimitThresholdMs = 0)
        {
            // A null up id leaves upSwitch null; every later use checks for null, and a scroll in
            // that direction is then dropped.
            if (upOriginalSwitchFunctionId != null)
                upSwitch = new SwitchControl(scrollFunctionName + ".UpSwitchControl", upOriginalSwitchFunctionId.Regularity, upOriginalSwitchFunctionId.Regular, upOriginalSwitchFunctionId.Index, this);

            if (downOriginalSwitchFunctionId != null)
                downSwitch = new SwitchControl(scrollFunctionName + ".DownSwitchControl", downOriginalSwitchFunctionId.Regularity, downOriginalSwitchFunctionId.Regular, downOriginalSwitchFunctionId.Index, this);

            // If base colour not specified, choose control to read it from: up then down
            colourFromSwitch = !baseColour.HasValue
                ? upOriginalSwitchFunctionId != null
                    ? upSwitch
                    : downSwitch
                : null;

            // These details are copied from the up or down switches
            var firstFunctionId = upOriginalSwitchFunctionId ?? downOriginalSwitchFunctionId;

            // If both ids are null, firstFunctionId is null and this line throws. At least one
            // switch id must be given.
            scrollFunction = new ScrollFunction(scrollFunctionName, firstFunctionId.Regularity, firstFunctionId.Regular, firstFunctionId.Index, this,
                scrollFunctionLegends, baseColour.GetValueOrDefault(),
                scrollRateLimitThresholdMs);

            // This runs before the switches are assigned, so neither has prepare data yet and
            // input validity starts as Invalid. It is set again when a switch receives Prepare.
            UpdateScrollFunctionPrepareData();

            var assigner = Assigner.TheAssigner;

            // Assignment comes last, after scrollFunction exists, because a SwitchControl's
            // Prepare calls back into the adaptor and uses scrollFunction.
            if (upOriginalSwitchFunctionId != null)
                assigner.AssignById(upSwitch, upOriginalSwitchFunctionId);

            if (downOriginalSwitchFunctionId != null)
                assigner.AssignById(downSwitch, downOriginalSwitchFunctionId);
        }

        static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(SwitchesToScroll));

        SwitchControl UseBaseColourFrom { get => colourFromSwitch; }

        public AssignerFunction ScrollAssignerFunction { get => scrollFunction; }

        /// <summary>Id of the scroll function</summary>
        public FunctionId ScrollFunctionId { get => scrollFunction.Id; }

        public void UpdateScrollFunctionPrepareData(LedColourType? baseColour = null)
        {
            // The colour is only overwritten when the caller passes one in. A call with no colour
            // keeps the colour already set and only refreshes input validity.
            if (baseColour.HasValue)
            {
                scrollFunction.SetBaseColour(baseColour.Value, false);
            }

            // The function is Valid if either switch accepts input. With one switch missing,
            // validity follows the other switch alone.
            scrollFunction.SetInputValidity((upSwitch?.SwitchInputValid ?? false) || (downSwitch?.SwitchInputValid ?? false)
                ? InputValidity.InputValid : InputValidity.InputInvalid, false);

            scrollFunction.PrepareAgain();
        }

        // Each switch that triggers actions to be performed
        protected class SwitchControl : AssignerControl
        {
            private readonly SwitchesToScroll pair;
            private PrepareEventArgs ourData;

            public SwitchControl(string name,
                AssignerRegularity regularity,
                int regular,
                int index,
                SwitchesToScroll adaptor)
                : base(name, regularity, regular, index)
            {
                this.pair = adaptor;
            }

            public bool SwitchInputValid { get => ourData?.InputValid == InputValidity.InputValid; }

            public LedColourType SwitchBaseColour { get => ourData?.BaseColour ?? default; }

            public override void Display(ValueEventArgs e) { }
            public override void Prepare(PrepareEventArgs e)
            {
                ourData = e;

                // Only the switch chosen to supply the base colour passes its colour on. The other
                // switch still triggers a validity refresh.
                pair.UpdateScrollFunctionPrepareData(pair.UseBaseColourFrom == this ? e.BaseColour : (LedColourType?)null);
            }

            /// <summary>
            /// One scroll step is a press followed at once by a release on the original switch
            /// function.
            /// </summary>
            public void TriggerScrollAction(short surfaceId)
            {
                // Pressing button
                Send(new SwitchValueEventArgs(SwitchEventType.Press, surfaceId));

                // Releasing button
                Send(new SwitchValueEventArgs(SwitchEventType.Release, surfaceId));
            }
        }

        // This is the whole point of the adaptor class: convert up and down switch actions into a scroll action
        protected class ScrollFunction : AssignerFunction
        {
            readonly SwitchesToScroll pair;
            readonly ulong minimumInterval;
            ulong lastScroll;
            readonly bool limitScrolls;

            public ScrollFunction(string name,
                AssignerRegularity regularity,
                int regular,
                int index,
                SwitchesToScroll adaptor,
                string[] legends,
                LedColourType initialBaseColour,
                ulong switchPressLimitThresholdMs)
                : base(name, regularity, regular, index, DisplayAs.DisplayAsScrollDelta,
                    inputValid: InputValidity.InputValid,
                    baseColour: initialBaseColour)
            {
                this.pair = adaptor;
                AddLegends(legends);

                if (switchPressLimitThresholdMs > 0)
                {
                    limitScrolls = true;
                    minimumInterval = switchPressLimitThresholdMs;
                }
            }

            protected override internal void Input(ValueEventArgs e)
            {
                if (e is ScrollValueEventArgs scrollData)
                {
                    var scrollValue = scrollData.ScrollValue;
                    // With no rate limit, a scroll value of -3 sends three presses of the down
                    // switch. A value of 0 picks the down switch but sends nothing.
                    var scrollNumberToSend = Math.Abs(scrollValue);
                    // A scroll value of zero or less selects the down switch.
                    var switchControl = scrollValue > 0 ? pair.upSwitch : pair.downSwitch;
                    if (switchControl != null)
                    {
                        if (limitScrolls)
                        {
                            ulong now = EnvironmentEx.TickCount64;

                            // With a limit set, at most one step is sent per event, whatever the
                            // scroll size. For example, with a 100 ms limit, an event at 150 ms
                            // after the last step is acted on, but one at 100 ms is dropped.
                            // lastScroll starts at 0, so the first scroll is accepted once the
                            // tick count exceeds the limit.
                            if (scrollNumberToSend > 0 && now - lastScroll > minimumInterval)
                            {
                                switchControl.TriggerScrollAction(scrollData.SurfaceId);

                                lastScroll = now;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < scrollNumberToSend; i++)
                            {
                                switchControl.TriggerScrollAction(scrollData.SurfaceId);
                            }
                        }
                    }
                }
                else if (!(e is TouchValueEventArgs))
                    s_trace.TraceEvent(TraceEventType.Error, "ScrollFunction.Input requires scroll value but got " + e?.GetType());
            }

            /// <summary>
            /// PrepareData is replaced only when it is not already scroll data, so base collation
            /// always works on a ScrollPrepareEventArgs.
            /// </summary>
            protected override void CollatePrepareData()
            {
                // This class uses scroll prepare data
                if (!(PrepareData is ScrollPrepareEventArgs))
                    PrepareData = new ScrollPrepareEventArgs();

                base.CollatePrepareData();
            }
        }
    }
}
