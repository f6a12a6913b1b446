using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib.Adaptors
    {
    /// <summary>
    /// A switch adaptor that rejects a Press arriving within secondPressRejectThreshold of the previous Press.
    /// Any other Press, and every other switch event, is forwarded onto the real switch
    /// </summary>
    public partial class DoublePressRejectSwitch
        {
        // ReSharper disable once InconsistentNaming
        private static readonly SeverityTraceSource TS = new SeverityTraceSource("DoublePressRejectSwitch");
        /// <summary>
        /// Shown on the adaptor function when the caller gives no legends of its own.
        /// </summary>
        private static readonly string[] defaultAdaptorLegends = { "----" };
        private readonly RejectSwitchFunction functionToCreate;
        private readonly RejectSwitchControl switchControl;
        private readonly bool passThroughLegends;

        public DoublePressRejectSwitch(FunctionId originalFunctionId, string rejectSwitchFunctionName, ulong secondPressRejectThresholdMs, string[] rejectSwitchFunctionLegends = null)
            {
            // A null legend array means the original function's legends are passed through rather
            // than replaced by the default ones.
            passThroughLegends = (rejectSwitchFunctionLegends == null);
            var adaptorLegends = rejectSwitchFunctionLegends ?? defaultAdaptorLegends;
            // Create the Control we will always pass to Assigner (so it can copy the original function) and create the Switch Function
            var switchControlName = rejectSwitchFunctionName + "RejectSwitchControl";
            // The control shares the original function's regularity, regular and index, so only
            // its name tells it apart.
            switchControl = new RejectSwitchControl(switchControlName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this);
            functionToCreate = new RejectSwitchFunction(new FunctionId(rejectSwitchFunctionName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index), this, secondPressRejectThresholdMs, null, LedColourType.White, adaptorLegends);
            // Assigning the control to the original function last means both adaptor objects
            // already exist when the assigner starts talking to the control.
            Assigner.TheAssigner.AssignById(switchControl, originalFunctionId);
            }

        public FunctionId SwitchFunctionId => functionToCreate.Id;

        public bool PassLegendsThrough => passThroughLegends;

        protected void ControlDisplayValueChanged(LedValueEventArgs ledValueEventArgs)
            {
            functionToCreate.SendToDisplays(ledValueEventArgs);
            }

        private class RejectSwitchControl : AssignerControl
            {
            protected readonly DoublePressRejectSwitch adaptor;

            public RejectSwitchControl(string name, AssignerRegularity regularity, int regular, int index, DoublePressRejectSwitch adaptor) : base(name, regularity, regular, index)
                {
                this.adaptor = adaptor;
                }

            public override void Display(ValueEventArgs e)
                {
                // Anything other than an LED value is logged and dropped, so a non-LED display
                // value never reaches the adaptor function.
                if (!(e is LedValueEventArgs ledValueEventArgs))
                    {
                    DoublePressRejectSwitch.TS.TraceEvent(TraceEventType.Error, 0, "DoublePressRejectSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                    }

                adaptor.ControlDisplayValueChanged(ledValueEventArgs);
                }

            public override void Prepare(PrepareEventArgs e)
                {
                // Prepare data from the original function is copied onto the adaptor function,
                // keeping its own legends unless PassLegendsThrough is set.
                HelperFunctions.PassOnPrepareData(e, adaptor.functionToCreate, adaptor.PassLegendsThrough, true, true, true);
                }
            }

        private partial class RejectSwitchFunction : AssignerFunction
            {
            private readonly ulong secondPressRejectThreshold;
            private readonly DoublePressRejectSwitch adaptor;
            private ulong lastPressTick;

            protected internal override void Input(ValueEventArgs e)
                {
                if (e is SwitchValueEventArgs switchValueEventArgs)
                    {
                    // Only Press events are timed; every other switch event is forwarded straight
                    // away without touching lastPressTick.
                    if (switchValueEventArgs.SwitchValue == SwitchEventType.Press)
                        {
                        var now = EnvironmentEx.TickCount64;
                        // Unsigned subtraction, so with a 300 ms threshold a Press at tick 1250
                        // after one at 1000 gives 250 and is rejected, while one at 1400 gives 400
                        // and is sent.
                        var delta = now - lastPressTick;
                        if (delta < secondPressRejectThreshold)
                            {
                            DoublePressRejectSwitch.TS.TraceEvent(TraceEventType.Verbose, 0, "DoublePressRejectSwitch.Function.Input rejecting a Press event {0} ticks after first Press", delta);
                            }
                        else
                            {
                            DoublePressRejectSwitch.TS.TraceEvent(TraceEventType.Verbose, 0, "DoublePressRejectSwitch.Function.Input sending {0} to underlying function via control", switchValueEventArgs);
                            adaptor.switchControl.Send(switchValueEventArgs);
                            }

                        // The time is recorded even for a rejected Press, so a steady burst closer
                        // together than the threshold keeps being rejected after the first one.
                        lastPressTick = now;
                        }
                    else
                        {
                        adaptor.switchControl.Send(switchValueEventArgs);
                        }
                    }
                else
                    {
                    DoublePressRejectSwitch.TS.TraceEvent(TraceEventType.Error, 0, "DoublePressRejectSwitch.Function.Input received incorrect input type {0}", e.GetType());
                    }
                }
            }
        }
    }
