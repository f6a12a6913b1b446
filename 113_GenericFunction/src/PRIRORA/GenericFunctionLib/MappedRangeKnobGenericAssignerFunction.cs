/*
 * Converts knob values between a function scale and a display scale by linear interpolation
 * through a low and a high MappedValue point, optionally bent at a mid point into two segments.
 * Raw input arriving in display units is turned into function units in AssignerAction before the
 * base knob logic sees it. Values leaving through ConvertToOutput and GetLinkedInputValue are
 * turned back into display units. CollatePrepareData rewrites the base travel and scaled ranges
 * into display units as well. The readonly mapping points and the processLowEndFirst flag are
 * fixed in the constructor and shared by both conversion directions.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    public class MappedRangeKnobGenericAssignerFunction : KnobGenericAssignerFunction
    {
        /// <summary>
        /// Immutable pairing of one function-space value with the display-space value it should
        /// appear as.
        /// </summary>
        public class MappedValue
        {
            private readonly double funcVal;
            private readonly double dispVal;

            public MappedValue(double funcVal, double dispVal)
            {
                this.funcVal = funcVal;
                this.dispVal = dispVal;
            }

            public double FuncVal => funcVal;

            public double DispVal => dispVal;
        }

        /// <summary>
        /// The two endpoint mappings bound the conversion; values outside them are extrapolated
        /// along the nearest segment rather than clamped.
        /// </summary>
        private readonly MappedValue lowFunctionDisplayPoint;
        private readonly MappedValue highFunctionDisplayPoint;
        /// <summary>
        /// True when the display scale runs opposite to the function scale. It is used to swap min
        /// and max in CollatePrepareData and to pick the segment in DisplayToFunction.
        /// </summary>
        private readonly bool processLowEndFirst;



        /// <summary>
        /// Optional bend point; when null the mapping is a single straight line from the low point
        /// to the high point.
        /// </summary>
        private readonly MappedValue midFunctionDisplayPoint;

        public MappedRangeKnobGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, string[] legends, RealGenericFunction genFunc, MappedValue funcMinMapPoint, MappedValue funcMaxMapPoint, MappedValue funcMidMapPoint = null, bool inverted = false, ScaleType scale = ScaleType.Linear, double accelerateBelow = double.NaN, double accelerateAbove = double.NaN, double travelMultiplier = 1.0, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LinkBehaviour linkingBehaviour = LinkBehaviour.Auto, bool infiniteRotation = false) : this(new FunctionId(name, regularity, regular, index), displayAs, legends, genFunc, funcMinMapPoint, funcMaxMapPoint, funcMidMapPoint, inverted, scale, accelerateBelow, accelerateAbove, travelMultiplier, displayUnits, linkingBehaviour, infiniteRotation)
        {
        }

        public MappedRangeKnobGenericAssignerFunction(FunctionId functionId, DisplayAs displayAs, string[] legends, RealGenericFunction genFunc, MappedValue funcMinMapPoint, MappedValue funcMaxMapPoint, MappedValue funcMidMapPoint = null, bool inverted = false, ScaleType scale = ScaleType.Linear, double accelerateBelow = double.NaN, double accelerateAbove = double.NaN, double travelMultiplier = 1.0, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LinkBehaviour linkingBehaviour = LinkBehaviour.Auto, bool infiniteRotation = false) : base(functionId, displayAs, legends, genFunc, inverted, scale, accelerateBelow, accelerateAbove, travelMultiplier, displayUnits, linkingBehaviour, infiniteRotation)
        {
            // Because && binds tighter than ||, this reads "no mid point, or min <= mid <= max" on
            // the function axis.
            PriroraAssert.Assert(funcMidMapPoint == null || funcMinMapPoint.FuncVal <= funcMidMapPoint.FuncVal && funcMidMapPoint.FuncVal <= funcMaxMapPoint.FuncVal, "The mid function value must be between the min and max function values");
            // The display axis may run either way, so the mid display value may lie between the
            // endpoints in ascending or descending order.
            PriroraAssert.Assert(funcMidMapPoint == null || funcMinMapPoint.DispVal <= funcMidMapPoint.DispVal && funcMidMapPoint.DispVal <= funcMaxMapPoint.DispVal || funcMaxMapPoint.DispVal <= funcMidMapPoint.DispVal && funcMidMapPoint.DispVal <= funcMinMapPoint.DispVal, "Bad mapped value range - the mapped mid value must be between the mapped min and mapped max");
            // Every segment used by Interp needs distinct endpoints on both axes, otherwise (x1 -
            // x0) is zero in one of the two conversion directions.
            PriroraAssert.Assert(!funcMinMapPoint.FuncVal.Equals(funcMaxMapPoint.FuncVal) && !funcMinMapPoint.DispVal.Equals(funcMaxMapPoint.DispVal) && (funcMidMapPoint == null || !funcMinMapPoint.FuncVal.Equals(funcMidMapPoint.FuncVal) && !funcMidMapPoint.FuncVal.Equals(funcMaxMapPoint.FuncVal) && !funcMinMapPoint.DispVal.Equals(funcMidMapPoint.DispVal) && !funcMidMapPoint.DispVal.Equals(funcMaxMapPoint.DispVal)), "Function and display values should be unique (or else we'll get a divide by zero trying to convert them)");
            lowFunctionDisplayPoint = funcMinMapPoint;
            highFunctionDisplayPoint = funcMaxMapPoint;
            this.midFunctionDisplayPoint = funcMidMapPoint;
            // Example: low (0, 100) and high (10, 0) give 0 < 100, so the flag is true and the
            // display scale is descending.
            processLowEndFirst = highFunctionDisplayPoint.DispVal < lowFunctionDisplayPoint.DispVal;
        }

        /// <summary>
        /// The incoming value is in display units, so it is mapped into function units before the
        /// base class applies its knob handling. Non-real inputs pass through unchanged.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            if (linkedRawInputVal is RealValueEventArgs realValueEvent)
                linkedRawInputVal = new RealValueEventArgs(DisplayToFunction(realValueEvent.RealValue));

            return base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
        }

        /// <summary>
        /// The base result is in function units and is mapped to display units afterwards. A
        /// DisplayRealValueEventArgs has both its RealValue and EffectiveValue mapped and keeps its
        /// more specific type.
        /// </summary>
        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            var newValue = base.ConvertToOutput(currentDisplayVal, currentUngroupedVal, currentVal);

            if (newValue is RealValueEventArgs realValueEvent)
            {
                if (newValue is DisplayRealValueEventArgs displayRealValueEvent)
                    newValue = new DisplayRealValueEventArgs(FunctionToDisplay(displayRealValueEvent.RealValue), FunctionToDisplay(displayRealValueEvent.EffectiveValue));
                else  // NOT display real value
                    newValue = new RealValueEventArgs(FunctionToDisplay(realValueEvent.RealValue));
            }

            return newValue;
        }

        /// <summary>
        /// The linked value produced by the base is in function units and is converted to display
        /// units for the linked consumer.
        /// </summary>
        protected override ValueEventArgs GetLinkedInputValue(ValueEventArgs inputFunctionPreviousDisplayValue, ValueEventArgs inputFunctionNewDisplayValue, ValueEventArgs inputFunctionNewUngroupedValue, ValueEventArgs rawInputValue)
        {
            var newValue = base.GetLinkedInputValue(inputFunctionPreviousDisplayValue, inputFunctionNewDisplayValue, inputFunctionNewUngroupedValue, rawInputValue);

            if (newValue is RealValueEventArgs realValueEvent)
                newValue = new RealValueEventArgs(FunctionToDisplay(realValueEvent.RealValue));

            return newValue;
        }

        protected override void CollatePrepareData()
        {
            base.CollatePrepareData();

            if (PrepareData is RealPrepareEventArgs realPrepareData)
            {
                // Example: low (0, 100), high (10, 0), travel 0..10. Mapping directly would give
                // min 100 and max 0, so the ends are swapped and min becomes FunctionToDisplay(10)
                // = 0 while max becomes FunctionToDisplay(0) = 100.
                double newMin = FunctionToDisplay(processLowEndFirst ? realPrepareData.TravelMax : realPrepareData.TravelMin);
                double newMax = FunctionToDisplay(processLowEndFirst ? realPrepareData.TravelMin : realPrepareData.TravelMax);
                double newScaleMin = FunctionToDisplay(processLowEndFirst ? realPrepareData.ScaledMax : realPrepareData.ScaledMin);
                double newScaleMax = FunctionToDisplay(processLowEndFirst ? realPrepareData.ScaledMin : realPrepareData.ScaledMax);


                realPrepareData.TravelMin = newMin;
                realPrepareData.TravelMax = newMax;
                realPrepareData.ScaledMin = newScaleMin;
                realPrepareData.ScaledMax = newScaleMax;
            }
        }

        /// <summary>
        /// Straight-line interpolation, and extrapolation outside the range. Example: Interp(5, 0,
        /// 100, 10, 0) = 100 + (-100) * 5 / 10 = 50.
        /// </summary>
        private double Interp(double x, double x0, double y0, double x1, double y1) => y0 + (y1 - y0) * (x - x0) / (x1 - x0);

        /// <summary>
        /// The segment is chosen by comparing against the mid point's function value; a value equal
        /// to it uses the upper segment and yields exactly the mid display value. Example: low (0,
        /// 0), mid (5, 80), high (10, 100): 2.5 maps to 40 and 7.5 maps to 90.
        /// </summary>
        private double FunctionToDisplay(double funcVal)
        {
            if (midFunctionDisplayPoint == null)
                return Interp(funcVal,
                                lowFunctionDisplayPoint.FuncVal, lowFunctionDisplayPoint.DispVal,
                                highFunctionDisplayPoint.FuncVal, highFunctionDisplayPoint.DispVal);
            else
            {
                if (funcVal < midFunctionDisplayPoint.FuncVal)
                    return Interp(funcVal,
                                    lowFunctionDisplayPoint.FuncVal, lowFunctionDisplayPoint.DispVal,
                                    midFunctionDisplayPoint.FuncVal, midFunctionDisplayPoint.DispVal);
                else  // NOT smaller than the mid point
                    return Interp(funcVal,
                                    midFunctionDisplayPoint.FuncVal, midFunctionDisplayPoint.DispVal,
                                    highFunctionDisplayPoint.FuncVal, highFunctionDisplayPoint.DispVal);
            }
        }

        /// <summary>
        /// Inverse of FunctionToDisplay, using the same points with the axes swapped.
        /// </summary>
        private double DisplayToFunction(double dispVal)
        {
            if (midFunctionDisplayPoint == null)
                return Interp(dispVal,
                                lowFunctionDisplayPoint.DispVal, lowFunctionDisplayPoint.FuncVal,
                                highFunctionDisplayPoint.DispVal, highFunctionDisplayPoint.FuncVal);
            else
            {
                // On an ascending display scale, values below the mid display belong to the lower
                // segment; on a descending one, values at or above it do. Example: low (0, 100),
                // mid (5, 40), high (10, 0): 70 >= 40 picks the lower segment and gives 5 * (70 -
                // 100) / (40 - 100) = 2.5.
                if (processLowEndFirst ? dispVal >= midFunctionDisplayPoint.DispVal : dispVal < midFunctionDisplayPoint.DispVal)
                    return Interp(dispVal,
                                    lowFunctionDisplayPoint.DispVal, lowFunctionDisplayPoint.FuncVal,
                                    midFunctionDisplayPoint.DispVal, midFunctionDisplayPoint.FuncVal);
                else  // NOT smaller than the mid point
                    return Interp(dispVal,
                                    midFunctionDisplayPoint.DispVal, midFunctionDisplayPoint.FuncVal,
                                    highFunctionDisplayPoint.DispVal, highFunctionDisplayPoint.FuncVal);
            }
        }
    }
}
