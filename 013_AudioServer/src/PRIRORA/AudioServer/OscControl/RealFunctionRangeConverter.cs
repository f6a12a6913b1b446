/*
 * Links an assigner control to a real-valued function whose range differs from the control's
 * travel range. Both public constructors lead to the private one. It creates an
 * EventAssignerControl from the name, regularity, regular and index, wires the control's prepare
 * and display events and the function's ValueOutput, and assigns the control to the named network
 * function at the AudioServer location. Prepare events set the travel range on the inner
 * RangeMappedFunction. Display values arrive in travel units and are mapped to the function range.
 * Values entering the function are mapped back to travel units and sent through the control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.OscControl
{
    public class RealFunctionRangeConverter
    {
        #region Constructor
        /// <summary>
        /// Min/max form: the function range is newMin to newMax, and the scale type and skew are
        /// passed on unchanged.
        /// </summary>
        public RealFunctionRangeConverter(string converterName,
                                          string functionName,
                                          AssignerRegularity regularity,
                                          int regular,
                                          int index,
                                          double newMin,
                                          double newMax,
                                          DisplayAs displayAs,
                                          ScaleType scaleType = ScaleType.Linear,
                                          double skew = 1d)
            : this(converterName, functionName, regularity, regular, index,
                   new RangeMappedFunction(converterName, regularity, regular, index,
                                           newMin, newMax, displayAs, scaleType, skew))
        { }

        /// <summary>
        /// Piecewise form: control reference points and function values are paired by position, and
        /// the constant-section, inverted and scale options pass through to the base function.
        /// </summary>
        public RealFunctionRangeConverter(string converterName,
                                          string functionName,
                                          AssignerRegularity regularity,
                                          int regular,
                                          int index,
                                          DisplayAs displayAs,
                                          IReadOnlyList<double> mappedControlRefPoints,
                                          IReadOnlyList<double> mappedFunctionValues,
                                          bool firstSectionConstantValue = false,
                                          bool lastSectionConstantValue = false,
                                          bool inverted = false,
                                          ScaleType scaleType = ScaleType.Linear)
            : this(converterName, functionName, regularity, regular, index,
                   new RangeMappedFunction(converterName, regularity, regular, index,
                                           displayAs, mappedControlRefPoints, mappedFunctionValues,
                                           firstSectionConstantValue, lastSectionConstantValue,
                                           inverted, scaleType))
        { }

        private RealFunctionRangeConverter(string converterName,
                                                 string functionName,
                                                 AssignerRegularity regularity,
                                                 int regular,
                                                 int index,
                                                 RangeMappedFunction realFunc)
        {
            _eventAssignerControl = new EventAssignerControl(new ControlId(converterName, regularity, regular, index));
            _realFunc = realFunc;

            // Events are wired before AssignById, so any prepare or display event raised during
            // the assignment reaches these handlers.
            _eventAssignerControl.PrepareChanged += OnControlPrepareChanged;
            _eventAssignerControl.DisplayChanged += OnControlDisplayChanged;
            _realFunc.ValueOutput += OnFunctionValueOutput;

            Assigner.TheAssigner.AssignById(
                _eventAssignerControl,
                new NetworkFunctionId(functionName, regularity, regular, index, AssignerFunctionLocation.AudioServer));
        }
        #endregion
        #region Members
        #region Private Members
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(RealFunctionRangeConverter), SourceLevels.Warning);

        private readonly EventAssignerControl _eventAssignerControl;

        private readonly RangeMappedFunction _realFunc;
        #endregion
        #region Event Handlers
        /// <summary>
        /// The value was already mapped to travel units by RangeMappedFunction.Input and is
        /// forwarded unchanged.
        /// </summary>
        private void OnFunctionValueOutput(object sender, ValueEventArgs e)
        {
            _eventAssignerControl.Send(e);
        }

        /// <summary>
        /// Only RealPrepareEventArgs carry travel bounds. Any other kind is logged and dropped, and
        /// the previous travel range stays in force.
        /// </summary>
        private void OnControlPrepareChanged(object sender, PrepareEventArgs e)
        {
            if (!(e is RealPrepareEventArgs realPrepareArgs))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Invalid PrepareEventArgs");
                return;
            }
            _realFunc.ApplyPrepare(realPrepareArgs);
        }

        /// <summary>
        /// Display values come in travel units, and non-real values are logged and not shown.
        /// </summary>
        private void OnControlDisplayChanged(object sender, ValueEventArgs e)
        {
            if (e is RealValueEventArgs active)
            {
                _realFunc.DisplayTravelValue(active.RealValue);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Invalid ValueEventArgs");
            }
        }
        #endregion
        #endregion

        #region Child Class
        /// <summary>
        /// A real assigner function that converts between its own MinValue to MaxValue range and
        /// the travel range from the last prepare.
        /// </summary>
        internal class RangeMappedFunction : MappedLawRealAssignerFunction
        {
            #region Constructor

            public RangeMappedFunction(string name,
                              AssignerRegularity regularity,
                              int regular,
                              int index,
                              double newMin,
                              double newMax,
                              DisplayAs displayAs,
                              ScaleType scaleType = ScaleType.Linear,
                              double skew = 1d)
                : base(name, regularity, regular, index,
                       displayAs, newMin, newMin, newMax, double.NaN, double.NaN, double.NaN,
                       double.NaN, InputValidity.InputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, false, 1d, scaleType, skew) { }

            /// <summary>
            /// Element 0 of functionValues is read here, so an empty list fails before the base
            /// constructor runs.
            /// </summary>
            public RangeMappedFunction(string name,
                                    AssignerRegularity regularity,
                                    int regular,
                                    int index,
                                    DisplayAs displayAs,
                                    IReadOnlyList<double> controlRefPoints,
                                    IReadOnlyList<double> functionValues,
                                    bool firstSectionConstantValue = false,
                                    bool lastSectionConstantValue = false,
                                    bool inverted = false,
                                    ScaleType scaleType = ScaleType.Linear)
                : base(name, regularity, regular, index, displayAs,
                       functionValues[0], controlRefPoints, functionValues, firstSectionConstantValue,
                       lastSectionConstantValue, double.NaN, double.NaN, InputValidity.InputInvalid,
                       DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, inverted, 1d, scaleType) { }
            #endregion
            #region Members

            #region Internal Methods
            internal void DisplayTravelValue(double travelValue)
            {
                SendToDisplays(new RealValueEventArgs(MapFromTravel(travelValue)));
            }

            /// <summary>
            /// travelRange is cached from the two bounds, so both mapping methods use the latest
            /// prepare. The remaining attributes are each set with false, and PrepareAgain runs
            /// once after all of them.
            /// </summary>
            internal void ApplyPrepare(RealPrepareEventArgs prepareArgs)
            {
                travelMin = prepareArgs.TravelMin;
                travelMax = prepareArgs.TravelMax;
                travelRange = travelMax - travelMin;

                SetBaseColour(prepareArgs.BaseColour, false);
                SetInputValidity(prepareArgs.InputValid, false);
                SetOutputValidity(prepareArgs.OutputValid, false);
                SetDisplayUnits(prepareArgs.DisplayUnits, false);
                ReplaceLegends(prepareArgs.Legends, false);
                SetTravelMultiplier(prepareArgs.TravelMultiplier, false);

                PrepareAgain();
            }
            #endregion
            #region Private Methods
            /// <summary>
            /// Linear rescale from the value range to the travel range. Example: with MinValue 0,
            /// MaxValue 100 and travel 0 to 1, value 25 gives fraction 0.25 and returns 0.25.
            /// </summary>
            private double MapToTravel(double value)
            {
                var numerator = value - MinValue;
                var outputRange = ValueRange;
                var fraction = numerator / outputRange;
                var fractionInNewRange = travelMin + (fraction * travelRange);
                return fractionInNewRange;
            }

            /// <summary>
            /// Inverse of MapToTravel: with the same ranges, travel 0.25 gives 25. Before any
            /// prepare both travel bounds are 0, so travelRange is 0 and this division yields NaN
            /// or infinity.
            /// </summary>
            private double MapFromTravel(double travelValue)
            {
                var fraction = (travelValue - travelMin) / travelRange;
                var outputRangeValue = MinValue + (fraction * ValueRange);
                return outputRangeValue;
            }
            #endregion
            #endregion
            #region Private Members
            private double ValueRange => MaxValue - MinValue;

            private double travelMin;
            private double travelMax;
            private double travelRange;
            #endregion
            #region Events
            public event EventHandler<ValueEventArgs> ValueOutput;
            #endregion
            #region Event Overrides
            /// <summary>
            /// Real values are mapped to travel units before output, and any other value kind is
            /// passed through unchanged. With no ValueOutput subscriber the value goes nowhere.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                if (e is RealValueEventArgs realValue)
                {
                    var outValue = MapToTravel(realValue.RealValue);
                    ValueOutput?.Invoke(this, new RealValueEventArgs(outValue));
                }
                else
                {
                    ValueOutput?.Invoke(this, e);
                }
            }
            #endregion
        }
        #endregion
    }
}
