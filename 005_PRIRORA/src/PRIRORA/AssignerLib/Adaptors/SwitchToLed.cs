using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Takes a switch (and its legends and colour), and produces a function that reflects the LED state of the switch only.
    /// It's a read-only virtual function, in that input sent to it is rejected.
    /// </summary>
    public class SwitchToLed
    {
        readonly SourceSwitchControl switchControl;
        readonly LedOnlyFunction ledFunction;
        readonly bool passLegendsThrough;

        /// <summary>Define the LED function only: the original switch is assigned to a control named
        /// 'LedFunctionName'.SwitchControl, whose LED state is passed on to the new function.</summary>
        /// <param name="originalFunctionId">Original by (old) Id</param>
        /// <param name="ledFunctionName"></param>
        /// <param name="ledFunctionLegends">Legends or null for pass through</param>
        public SwitchToLed(FunctionId originalFunctionId,
            string ledFunctionName,
            string[] ledFunctionLegends = null)
        {
            var assigner = Assigner.TheAssigner;

            // Are there given legends?  If not, pass through.
            passLegendsThrough = ledFunctionLegends == null;
            // When no legends are given, the placeholder legend is used until legends arrive
            // through pass-through.
            string[] legendsToUse = ledFunctionLegends ?? defaultLegends;

            var callbackFunctionName = ledFunctionName + ".SwitchControl";

            // The LED function copies the original's regularity, regular and index, but takes the
            // new name.
            switchControl = new SourceSwitchControl(callbackFunctionName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this);
            ledFunction = new LedOnlyFunction(ledFunctionName,
                originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, legendsToUse);

            // The LED function is built before this assignment because Prepare and Display on the
            // control forward data into ledFunction.
            assigner.AssignById(switchControl, originalFunctionId);
        }

        public SwitchToLed(string originalFunctionName,
            AssignerRegularity originalFunctionRegularity, int originalFunctionRegular, int originalFunctionIndex,
            string ledFunctionName,
            string[] ledFunctionLegends = null)
            : this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex),
                ledFunctionName, ledFunctionLegends)
        {
        }

        static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(SwitchToLed));
        static readonly string[] defaultLegends = { "----" };

        public bool PassLegendsThrough { get => passLegendsThrough; }

        public AssignerFunction LedFunction { get => ledFunction; }
        public FunctionId LedFunctionId { get => ledFunction.Id; }

        protected void ControlDisplayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            ledFunction.SendToDisplays(ledValueEventArgs);
        }

        // Passes the original switch's data on to the LED function
        private class SourceSwitchControl : AssignerControl
        {
            private readonly SwitchToLed owner;

            public SourceSwitchControl(string name,
                AssignerRegularity regularity,
                int regular,
                int index,
                SwitchToLed switchToLed)
                : base(name,
                    regularity,
                    regular,
                    index)
            {
                this.owner = switchToLed;
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare data is copied onto the LED function. Legends are passed only when none
                // were given at construction.
                HelperFunctions.PassOnPrepareData(e, owner.ledFunction, owner.PassLegendsThrough, true, true);
            }

            public override void Display(ValueEventArgs e)
            {
                // Only LED values can be mirrored. Any other value type is logged as an error and
                // dropped.
                if (!(e is LedValueEventArgs ledValueEventArgs))
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "SwitchToLedControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                owner.ControlDisplayValueChanged(ledValueEventArgs);
            }
        }

        private class LedOnlyFunction : AssignerFunction
        {
            public LedOnlyFunction(string name,
                AssignerRegularity regularity,
                int regular,
                int index,
                string[] legends)
                : base(name, regularity, regular, index,
                    displayAs: DisplayAs.DisplayAsSwitch,
                    inputValid: InputValidity.InputInvalid,
                    outputValid: OutputValidity.OutputValid)
            {
                AddLegends(legends);
            }

            // This function accepts no input, so any input received is logged as an error
            protected override internal void Input(ValueEventArgs e)
            {
                s_trace.TraceEvent(TraceEventType.Error, "LED Function received input");
            }
        }
    }
}
