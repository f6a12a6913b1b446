using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    public class OnOffSwitches
    {
        /// <summary>
        /// Hidden socket for the original function to connect to.
        /// </summary>
        private readonly Control control;

        /// <summary>
        /// First Css function to control. By definition this is switched on when the original function is on.
        /// </summary>
        private readonly AssignerFunction onSwitchFunction;

        /// <summary>
        /// Second Css function to control. By definition this is switched on when the original function is off.
        /// </summary>
        private readonly AssignerFunction offSwitchFunction;

        /// <summary>
        /// Last value received from the original function.
        /// </summary>
        private PRIRORA.NetworkTypes.LedValueEventArgs lastLedValue;

        /// <summary>
        /// Whether to pass the background colour to the first css function.
        /// </summary>
        private readonly bool passBaseColourThroughToOnSwitch;
        private readonly bool passBaseColourThroughToOffSwitch;
        private readonly bool createOnSwitchLegends;
        private readonly bool createOffSwitchLegends;

        /// <summary>
        /// Construct an object to implement on off switching
        /// </summary>
        /// <param name="originalFunctionName">Name of the original funcion to monitor</param>
        /// <param name="originalFunctionRegularity">Regularity of the original funcion to monitor</param>
        /// <param name="originalFunctionRegular">Value of the original funcion to monitor</param>
        /// <param name="originalFunctionIndex">Index of the original funcion to monitor</param>
        /// <param name="onSwitchFunctionName">Name of the first relay, this will be lit and enabled if the original function is on.</param>
        /// <param name="offSwitchFunctionName">Name of the second relay, this will be lit and enabled if the original function is off.</param>
        /// <param name="onSwitchFunctionLegends">Optional legends to put on the first relay, otherwise the legends of the original function are copied.</param>
        /// <param name="offSwitchFunctionLegends">Optional legends to put on the second relay, otherwise the on off legends of the original function are copied.</param>
        /// <param name="onSwitchBaseColour">Optional colour to set the first function that otherwise engages the colour of the legend lamp being lit.</param>
        /// <param name="offSwitchBaseColour">Optional colour to set the second function that otherwise engages the colour of the legend lamp being lit.</param>
        public OnOffSwitches(
            string originalFunctionName,
            AssignerRegularity originalFunctionRegularity, 
            int originalFunctionRegular, 
            int originalFunctionIndex,
            string onSwitchFunctionName,
            string offSwitchFunctionName,
            string[] onSwitchFunctionLegends = null,
            string[] offSwitchFunctionLegends = null,
            PRIRORA.NetworkTypes.LedColourType onSwitchBaseColour = PRIRORA.NetworkTypes.LedColourType.NotSet,
            PRIRORA.NetworkTypes.LedColourType offSwitchBaseColour = PRIRORA.NetworkTypes.LedColourType.NotSet) :
                this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex), 
                     onSwitchFunctionName, 
                     offSwitchFunctionName, 
                     onSwitchFunctionLegends, offSwitchFunctionLegends,
                     onSwitchBaseColour, offSwitchBaseColour)
            {
            }

        /// <summary>
        /// Construct an object to implement on off switching
        /// </summary>
        /// <param name="originalFunctionId">Id of the original funcion to monitor</param>
        /// <param name="onSwitchFunctionName">Name of the first relay, this will be lit and enabled if the original function is on.</param>
        /// <param name="offSwitchFunctionName">Name of the second relay, this will be lit and enabled if the original function is off.</param>
        /// <param name="onSwitchFunctionLegends">Optional legends to put on the first relay, otherwise the legends of the original function are copied.</param>
        /// <param name="offSwitchFunctionLegends">Optional legends to put on the second relay, otherwise the on off legends of the original function are copied.</param>
        /// <param name="onSwitchBaseColour">Optional colour to set the first function that otherwise engages the colour of the legend lamp being lit.</param>
        /// <param name="offSwitchBaseColour">Optional colour to set the second function that otherwise engages the colour of the legend lamp being lit.</param>
        public OnOffSwitches(
            FunctionId originalFunctionId,
            string onSwitchFunctionName,
            string offSwitchFunctionName,
            string[] onSwitchFunctionLegends = null,
            string[] offSwitchFunctionLegends = null,
            PRIRORA.NetworkTypes.LedColourType onSwitchBaseColour = PRIRORA.NetworkTypes.LedColourType.NotSet,
            PRIRORA.NetworkTypes.LedColourType offSwitchBaseColour = PRIRORA.NetworkTypes.LedColourType.NotSet)
        {
            // The hidden control takes the on switch name plus a fixed suffix, so two adapters
            // built with the same on switch name would produce controls with the same name.
            var onOffSwitchesControlName = onSwitchFunctionName + ".OnOffSwitchesControl";
            this.control = new Control(onOffSwitchesControlName,
                                       originalFunctionId.Regularity,
                                       originalFunctionId.Regular,
                                       originalFunctionId.Index,
                                       this);
            // Null legends mean the switch legends are rebuilt from the original function's
            // legends on every Prepare. Supplied legends are never replaced.
            this.createOnSwitchLegends = onSwitchFunctionLegends == null;
            this.createOffSwitchLegends = offSwitchFunctionLegends == null;
            // Both switches share the original function's regularity, regular and index. Only the
            // final flag tells them apart, true for the on switch and false for the off switch.
            this.onSwitchFunction = new Function(onSwitchFunctionName,
                                                 originalFunctionId.Regularity,
                                                 originalFunctionId.Regular,
                                                 originalFunctionId.Index,
                                                 this,
                                                 onSwitchFunctionLegends,
                                                 onSwitchBaseColour,
                                                 true);
            this.offSwitchFunction = new Function(offSwitchFunctionName,
                                                  originalFunctionId.Regularity,
                                                  originalFunctionId.Regular,
                                                  originalFunctionId.Index,
                                                  this,
                                                  offSwitchFunctionLegends, 
                                                  offSwitchBaseColour,
                                                  false);
            // A None base colour means the original function's base colour is forwarded on
            // Prepare. Any explicit colour stops that forwarding and is kept.
            this.passBaseColourThroughToOnSwitch = onSwitchBaseColour == PRIRORA.NetworkTypes.LedColourType.NotSet;
            this.passBaseColourThroughToOffSwitch = offSwitchBaseColour == PRIRORA.NetworkTypes.LedColourType.NotSet;

            // The control is created and assigned last, so both switch functions and the flags
            // already exist if the assigner calls Display or Prepare during assignment.
            Assigner.TheAssigner.AssignById(this.control, originalFunctionId);
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("OnOffSwitches");

        /// <summary>
        /// Get the function that is on in response to the original function being on.
        /// </summary>
        public AssignerFunction OnSwitchFunction
        {
            get
            {
                return this.onSwitchFunction;
            }
        }

        /// <summary>
        /// Get the function that is on in response to the original function being off.
        /// </summary>
        public AssignerFunction OffSwitchFunction
        {
            get
            {
                return this.offSwitchFunction;
            }
        }

        private bool PassBaseColourThroughToOnSwitch
        {
            get
            {
                return this.passBaseColourThroughToOnSwitch;
            }
        }

        private bool PassBaseColourThroughToOffSwitch
        {
            get
            {
                return this.passBaseColourThroughToOffSwitch;
            }
        }

        private bool CreateOnSwitchLegends
        {
            get
            {
                return this.createOnSwitchLegends;
            }
        }

        private bool CreateOffSwitchLegends
        {
            get
            {
                return this.createOffSwitchLegends;
            }
        }

        private bool IsOriginalFunctionOn
        {
            // Before any display value arrives the original function counts as off, so the off
            // switch would be lit first. Any status other than Off, not just a steady on, counts
            // as on.
            get { return this.lastLedValue != null && this.lastLedValue.LedStatus != LedStatus.Off; }
        }

        /// <summary>
        /// The two switches always show opposite states, both driven from the one lamp value of the
        /// original function. The original's own LED detail is reduced to plain On or Off here.
        /// </summary>
        protected void ControlDisplayValueChanged(PRIRORA.NetworkTypes.LedValueEventArgs ledValueEventArgs)
        {
            this.lastLedValue = ledValueEventArgs;
            bool onOrOff = this.IsOriginalFunctionOn;
            this.OnSwitchFunction.SendToDisplays(onOrOff ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off);
            this.OffSwitchFunction.SendToDisplays(onOrOff ? PRIRORA.NetworkTypes.LedValueEventArgs.Off : PRIRORA.NetworkTypes.LedValueEventArgs.On);
        }

        /// <summary>
        /// The update flag is passed straight through to ReplaceLegends. Prepare passes false
        /// because PassOnPrepareData follows immediately.
        /// </summary>
        private void ReplaceLegends(PRIRORA.NetworkTypes.PrepareEventArgs prepareEventArgs, bool update = true)
        {
            if (this.CreateOnSwitchLegends)
            {
                this.OnSwitchFunction.ReplaceLegends(
                    this.MakeLegends(prepareEventArgs.Legends, "On"), update);
            }

            if (this.CreateOffSwitchLegends)
            {
                this.OffSwitchFunction.ReplaceLegends(
                    this.MakeLegends(prepareEventArgs.Legends, "Off"), update);
            }
        }

        /// <summary>
        /// Element 0 is the original first legend without a suffix, and each later element is the
        /// original at the same position plus a suffix. For example {"Mute", "M"} with "On" becomes
        /// {"Mute", "Mute On", "M On"}, which is one longer than the input. Null or empty input
        /// gives just {"On"}.
        /// </summary>
        private string[] MakeLegends(string[] originalLegends, string suffix)
        {
            string[] legends;

            if (originalLegends == null || originalLegends.Length == 0)
            {
                legends = new[] { suffix };
            }
            else
            {
                legends = new string[originalLegends.Length + 1];
                legends[0] = originalLegends[0];
                string spacedSuffix = " " + suffix;
                for (int i = 0; i < originalLegends.Length; i++)
                {
                    legends[i+1] = originalLegends[i] + spacedSuffix;
                }
            }

            return legends;
        }

        private class Control : AssignerControl
        {
            private readonly OnOffSwitches owner;
            public Control(string name, AssignerRegularity regularity, int regular, int index, OnOffSwitches owner)
                : base(name, regularity, regular, index)
            {
                this.owner = owner;
            }

            public override void Display(ValueEventArgs e)
            {
                var ledValueEventArgs = e as PRIRORA.NetworkTypes.LedValueEventArgs;
                if (ledValueEventArgs == null)
                {
                    OnOffSwitches.Tracer.TraceEvent(
                        System.Diagnostics.TraceEventType.Error, 
                        0,
                        "OnOffSwitches.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(),
                        typeof(PRIRORA.NetworkTypes.LedValueEventArgs));
                }
                else
                {
                    this.owner.ControlDisplayValueChanged(ledValueEventArgs);
                }
            }

            public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e)
            {
                // Legends are replaced before the prepare data is passed on. PassOnPrepareData is
                // given false for legends, so it never overwrites the generated or fixed legends.
                // Only the base colour is forwarded, and only when the matching flag is set.
                this.owner.ReplaceLegends(e, false);
                HelperFunctions.PassOnPrepareData(e,
                                   this.owner.OnSwitchFunction,
                                   false,
                                   owner.PassBaseColourThroughToOnSwitch,
                                   true,
                                   true);
                HelperFunctions.PassOnPrepareData(e, 
                                   this.owner.OffSwitchFunction,
                                   false, 
                                   owner.PassBaseColourThroughToOffSwitch, 
                                   true,
                                   true);
             }
        }
         
        private class Function : AssignerFunction
        {
            private readonly OnOffSwitches owner;
            private readonly bool isOnSwitch;

            public Function(string name, AssignerRegularity regularity, int regular, int index, OnOffSwitches owner, string[] legends, PRIRORA.NetworkTypes.LedColourType baseColour, bool isOnSwitch)
                : base(name, regularity, regular, index, PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch, null, PRIRORA.NetworkTypes.InputValidity.InputValid, PRIRORA.NetworkTypes.OutputValidity.OutputValid, PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown, baseColour, true)
            {
                this.owner = owner;
                this.isOnSwitch = isOnSwitch;
                // When no legends are given, the placeholder is set here. ReplaceLegends
                // overwrites it on the first Prepare.
                this.AddLegends(legends ?? DefaultLegends);
            }

            private static readonly string[] DefaultLegends = { "----" };

            protected internal override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                var valueEventArgs = e as SwitchValueEventArgs;
                if (valueEventArgs == null)
                {
                    OnOffSwitches.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                     "OnOffSwitchesFunction.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }

                OnOffSwitches.Tracer.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose, 
                    0,
                    "{0} Adaptor function received input {1}", 
                    (this.isOnSwitch ? "SwitchOn" : "SwitchOff"), 
                    valueEventArgs.SwitchValue);
                bool? switchOn;
                // On and Held from either switch mean "set my state": the on switch sends On and
                // the off switch sends Off. Off from a switch sends the opposite value, so
                // releasing the off switch turns the original on.
                switch (valueEventArgs.SwitchValue)
                {
                    case PRIRORA.NetworkTypes.SwitchEventType.On:
                    case PRIRORA.NetworkTypes.SwitchEventType.Press:
                        switchOn = this.isOnSwitch;
                        break;

                    case PRIRORA.NetworkTypes.SwitchEventType.Off:
                        switchOn = !this.isOnSwitch;
                        break;

                    default:
                        switchOn = null;
                        break;
                }

                // Any other event type, such as a press or release, goes to the original
                // unchanged, with its surface id kept.
                if (!switchOn.HasValue)
                {
                    this.SendToOriginal(valueEventArgs);
                    return;
                }

                this.SendToOriginal(new SwitchValueEventArgs(
                    switchOn.Value ? PRIRORA.NetworkTypes.SwitchEventType.On : PRIRORA.NetworkTypes.SwitchEventType.Off,
                    valueEventArgs.SurfaceId));
            }

            private void SendToOriginal(PRIRORA.NetworkTypes.SwitchValueEventArgs switchValueEventArgs)
            {
                OnOffSwitches.Tracer.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose, 
                    0,
                    "Adaptor sending {0} to underlying function via control", 
                    switchValueEventArgs.SwitchValue);
                this.owner.control.Send(switchValueEventArgs);
            }
        }
    }
}
