using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
    {
    /// <summary>
    /// Class InvertSwitch exposes the FunctionId field InvertedFunctionId for
    /// network broadcast to ScreenManagers
    /// </summary>
    public class InvertSwitch
        {
        // ReSharper disable once InconsistentNaming
        private static readonly SeverityTraceSource TS = new SeverityTraceSource("InvertSwitch");
        /// <summary>
        /// Shown on the inverted function when the caller gives no legends of its own.
        /// </summary>
        private static readonly string[] defaultSwitchLegends = { "----" };
        private readonly bool passThroughLegends;

        // F0 and F1
        private readonly InvertSwitchControl invertSwitchControl; // F0
        private readonly InvertSwitchFunction invertSwitchFunction; // F1
        private readonly bool isOutputAlwaysValid;

        /// <summary>
        /// Constructor of Invert Switch Class; it will take a function name, possibly new legends, and
        /// Make a Control / Function that inverts the Press / Release state of the function.
        /// </summary>
        /// <param name="originalFunctionId"></param>
        /// <param name="invertSwitchFunctionName"></param>
        /// <param name="invertSwitchFunctionLegends"></param>
        public InvertSwitch(FunctionId originalFunctionId, string invertSwitchFunctionName, string[] invertSwitchFunctionLegends = null, bool outputAlwaysValid=false)
            {
            var assigner = Assigner.TheAssigner;
            // The longer constructor defaults outputAlwaysValid to true, this one to false.
            isOutputAlwaysValid = outputAlwaysValid;
            passThroughLegends = (invertSwitchFunctionLegends == null);
            var adaptorNewLegends = invertSwitchFunctionLegends ?? defaultSwitchLegends;

            var switchControlName = invertSwitchFunctionName+ "InvertSwitchControl";
            invertSwitchControl = new InvertSwitchControl(switchControlName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this);
            invertSwitchFunction = new InvertSwitchFunction(invertSwitchFunctionName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this, adaptorNewLegends);
            // Assigning the control last means both the control and the inverted function exist
            // before the assigner can call Prepare or Display.
            assigner.AssignById(invertSwitchControl, originalFunctionId);
            }

        /// <summary>
        /// This constructor simply calls the one above which it chains to.
        /// </summary>
        /// <param name="originalFunctionName"></param>
        /// <param name="originalFunctionRegularity"></param>
        /// <param name="originalFunctionRegular"></param>
        /// <param name="originalFunctionIndex"></param>
        /// <param name="invertSwitchFunctionName"></param>
        /// <param name="invertSwitchFunctionLegends"></param>
        public InvertSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity, int originalFunctionRegular, int originalFunctionIndex, string invertSwitchFunctionName, string[] invertSwitchFunctionLegends = null, bool outputAlwaysValid=true) : this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex), invertSwitchFunctionName, invertSwitchFunctionLegends, outputAlwaysValid)
            {
            // Repeats the assignment already made by the chained constructor, so it leaves the
            // value unchanged.
            isOutputAlwaysValid = outputAlwaysValid;
            }

        /// <summary>
        /// Tells upper layers whether the system should pass through the original legend or
        /// whether the inverter function should be replacing/overriding them
        /// </summary>
        public bool PassLegendsThrough => passThroughLegends;

        /// <summary>
        /// THIS MUST BE CALLED FOR APPLICATIONS TO BE ABLE TO BE INFORMTED OF THE INVERTER FUNCTION
        /// </summary>
        public AssignerFunction InvertedAssignerFunction => invertSwitchFunction;

        /// <summary>
        /// Gets the FunctionId of the AssignerFunctionI that influences the original function.
        /// </summary>
        public FunctionId InvertedFunctionId => invertSwitchFunction.Id;

        /// <summary>
        /// Called by the InvertSwitchControl when it has displayData that has changed
        /// </summary>
        /// <param name="ledValueEventArgs"></param>
        protected void ControlDisplayValueChanged(LedValueEventArgs ledValueEventArgs)
            {
            LedValueEventArgs e;
            // While the original function's output is not valid the inverted display is forced On,
            // whatever value came in.
            if (invertSwitchControl.DisplayDataValid)
                {
                LedStatus? invertedStatus = null;
                // Only On and Off are swapped; any other LED status, such as a flashing one, is
                // sent unchanged.
                if (ledValueEventArgs.LedStatus == LedStatus.Off)
                    invertedStatus = LedStatus.On;
                else if (ledValueEventArgs.LedStatus == LedStatus.On)
                    invertedStatus = LedStatus.Off;
                if (invertedStatus != null)
                    {
                    // A custom-string value is rebuilt as the same type so its display string
                    // survives the inversion.
                    if (ledValueEventArgs is CustomStringLedValueEventArgs csv)
                        {
                        e = new CustomStringLedValueEventArgs((LedStatus)invertedStatus, csv.DisplayString, ledValueEventArgs.MainColour, ledValueEventArgs.AltColour);
                        }
                    else
                        {
                        e = LedValueEventArgs.Create((LedStatus)invertedStatus, ledValueEventArgs.MainColour, ledValueEventArgs.AltColour);
                        }
                    }
                else
                    e = ledValueEventArgs;

                }
            else
                {
                e = LedValueEventArgs.On;
                }


            invertSwitchFunction.SendToDisplays(e);
            }

        protected class InvertSwitchControl : AssignerControl
            {
            protected InvertSwitch m_adaptor;
            private PrepareEventArgs lastPrepareData;

            public InvertSwitchControl(string name, AssignerRegularity regularity, int regular, int index, InvertSwitch adaptor) : base(name, regularity, regular, index)
                {
                m_adaptor = adaptor;
                }

            public bool DisplayDataValid
                {
                get
                    {
                    var collection = lastPrepareData;
                    // Copied to a local so a concurrent Prepare can't swap the data between the
                    // null test and the validity test.
                    return (collection != null && collection.OutputValid == OutputValidity.OutputValid);
                    }
                }

            public override void Display(ValueEventArgs e)
                {
                if (!(e is LedValueEventArgs ledValueEventArgs))
                    {
                    InvertSwitch.TS.TraceEvent(TraceEventType.Error, 0, "InvertSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                    }

                m_adaptor.ControlDisplayValueChanged(ledValueEventArgs);
                }

            public override void Prepare(PrepareEventArgs e)
                {
                // Stored before passing on, because DisplayDataValid reads it and the call just
                // below may use it.
                lastPrepareData = e;
                // Deliberately log the updated Prepare for Function but maintain the Control's own Prepare arguments
                HelperFunctions.PassOnPrepareData(e, m_adaptor.invertSwitchFunction, m_adaptor.PassLegendsThrough, true, !m_adaptor.isOutputAlwaysValid, true);
                if(m_adaptor.isOutputAlwaysValid && e.OutputValid != OutputValidity.OutputValid)
                    {
                    // With an always-valid output, an invalid original still needs a display
                    // value; null leads ControlDisplayValueChanged to show On, since
                    // DisplayDataValid is false here.
                    m_adaptor.ControlDisplayValueChanged(null);
                    }
                }
            }

        protected class InvertSwitchFunction : AssignerFunction
            {
            protected InvertSwitch m_adaptor;
            public const int ShortLegendLength = 4;

            public InvertSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, InvertSwitch adaptor, string[]legends) : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.White, true)
                {
                m_adaptor = adaptor;
                AddLegends(legends);
                }

            protected internal override void Input(ValueEventArgs e)
                {
                ValueEventArgs newValueEventArgs = e;
                if (e is SwitchValueEventArgs switchValueEventArgs)
                    {
                    if (switchValueEventArgs.SwitchValue == SwitchEventType.Press)
                        {
                        // Press and Release swap; every other switch event and any non-switch
                        // value goes to the original function unchanged.
                        newValueEventArgs = new SwitchValueEventArgs(SwitchEventType.Release, switchValueEventArgs.SurfaceId);
                        }
                    else if (switchValueEventArgs.SwitchValue == SwitchEventType.Release)
                        {
                        newValueEventArgs = new SwitchValueEventArgs(SwitchEventType.Press, switchValueEventArgs.SurfaceId);
                        }
                    }

                InvertSwitch.TS.TraceEvent(TraceEventType.Verbose, 0, "Adaptor sending {0} to underlying function via control", newValueEventArgs);
                m_adaptor.invertSwitchControl.Send(newValueEventArgs);
                }
            }
        }
    }
