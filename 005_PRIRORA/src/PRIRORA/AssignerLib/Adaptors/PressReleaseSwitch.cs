/*
 * Sits between an existing function and a new one so that a switch which only ever sends presses
 * behaves as press and release. A hidden Control is assigned to the original function's id; LED
 * values it receives are mirrored onto the new Function's displays, and its prepare data is copied
 * onto that function. Switch input to the Function is forwarded through the control. Each Press is
 * followed by a generated Release, and a Release that would directly follow another Release is
 * dropped, so a real Release arriving after a press is not sent twice. Anything that is not a
 * switch event is traced as an error and ignored.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Converter to get from a press only Css Switch to the more normal Press and release. Pass all Css messages
    /// to/from the originating function through this object; after each press a Css "Released" is inserted
    /// into the events sent on to the original function.
    /// </summary>
    public class PressReleaseSwitch
    {
        /// <summary>
        /// Hidden socket for the original function to connect to.
        /// </summary>
        private readonly Control control;

        private readonly Function function;

        /// <summary>
        /// True only when no legends were passed in; the control's Prepare then copies the original
        /// function's legends onto the new function.
        /// </summary>
        private readonly bool passLegendsThrough;

        public PressReleaseSwitch(FunctionId originalFunctionId, string pressReleaseSwitchFunctionName, string[] releaseSwitchFunctionLegends = null)
        {
            // Note the test is on the argument, so DefaultLegends still count as "pass through".
            this.passLegendsThrough = releaseSwitchFunctionLegends == null;
            var legends = releaseSwitchFunctionLegends ?? DefaultLegends;

            this.control = new Control(pressReleaseSwitchFunctionName + "PressReleaseSwitchControl",
                                       originalFunctionId.Regularity, 
                                       originalFunctionId.Regular, 
                                       originalFunctionId.Index, 
                                       this);
            this.function = new Function(pressReleaseSwitchFunctionName, 
                                         originalFunctionId.Regularity, 
                                         originalFunctionId.Regular, 
                                         originalFunctionId.Index, 
                                         this,
                                         legends);
            
            // Assigned last, after both the control and function exist, since the control's
            // callbacks use the function.
            Assigner.TheAssigner.AssignById(this.control, originalFunctionId);
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("PressReleaseSwitch");
        private static readonly string[] DefaultLegends = { "----" };

        public bool PassLegendsThrough
        {
            get
            {
                return this.passLegendsThrough;
            }
        }

        /// <summary>
        /// Relays the original function's LED state unchanged, so the new switch lights exactly as
        /// the original does.
        /// </summary>
        protected void ControlDisplayValueChanged(PRIRORA.NetworkTypes.LedValueEventArgs ledValueEventArgs) => this.function.SendToDisplays(ledValueEventArgs);

        private class Control : AssignerControl
        {
            private readonly PressReleaseSwitch owner;
            public Control(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, int index, PressReleaseSwitch owner)
                : base(name, regularity, regular, index)
            {
                this.owner = owner;
            }

            public override void Display(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                var valueEventArgs = e as PRIRORA.NetworkTypes.LedValueEventArgs;
                if (valueEventArgs != null)
                {
                    this.owner.ControlDisplayValueChanged(valueEventArgs);
                }
                else
                {
                    PressReleaseSwitch.Tracer.TraceEvent(
                        System.Diagnostics.TraceEventType.Error, 
                        0,
                        "PressReleaseSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(),
                        typeof(PRIRORA.NetworkTypes.LedValueEventArgs));
                }
            }

            public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e) => HelperFunctions.PassOnPrepareData(e, this.owner.function, this.owner.PassLegendsThrough, true, true, true);
        }

        private class Function : AssignerFunction
        {
            private readonly PressReleaseSwitch owner;
            /// <summary>
            /// Last value actually sent to the original function (initially the enum's default),
            /// used only to drop a second Release in a row.
            /// </summary>
            private PRIRORA.NetworkTypes.SwitchEventType lastSwitchValue;
            public Function(string name, AssignerRegularity regularity, int regular, int index, PressReleaseSwitch owner, string[] legends)
                : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
                this.AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                var valueEventArgs = e as SwitchValueEventArgs;
                if (valueEventArgs != null)
                {
                    // Press then generated Release: for a press from surface 3, the original
                    // function receives Press(3) and then Release(3).
                    if (valueEventArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Press)
                    {
                        this.SendToOriginal(valueEventArgs);
                        // Add on a release, with the same surface id as the press
                        this.SendToOriginal(new SwitchValueEventArgs(PRIRORA.NetworkTypes.SwitchEventType.Release, valueEventArgs.SurfaceId));
                    }
                    else if (valueEventArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Release && this.lastSwitchValue != PRIRORA.NetworkTypes.SwitchEventType.Release)
                    {
                        // A Release is forwarded only if the previous event sent was not a
                        // Release; after a Press the generated Release is already there, so the
                        // real one is dropped.
                        this.SendToOriginal(valueEventArgs);
                    }
                    else if (valueEventArgs.SwitchValue != PRIRORA.NetworkTypes.SwitchEventType.Release)
                    {
                        // All other switch values pass through unchanged and also reset the
                        // Release check.
                        this.SendToOriginal(valueEventArgs);
                    }
                    return;
                }

                PressReleaseSwitch.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                 "PressReleaseSwitch.Function.Input() called, but value isn't SwitchValueEventArgs");
            }
            
            private void SendToOriginal(PRIRORA.NetworkTypes.SwitchValueEventArgs switchValueEventArgs)
            {
                PressReleaseSwitch.Tracer.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose, 
                    0,
                    "Adaptor sending {0} to underlying function via control", 
                    switchValueEventArgs.SwitchValue);
                // Recorded before sending, so the value is already updated for the next Input
                // call.
                this.lastSwitchValue = switchValueEventArgs.SwitchValue;
                this.owner.control.Send(switchValueEventArgs);
            }
        }
    }
}
