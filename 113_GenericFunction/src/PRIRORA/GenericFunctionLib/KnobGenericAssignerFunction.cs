/*
 * Turns knob input into values for a real-valued generic function: it clamps raw input to the
 * grouped range, links input movement to the function value, and builds display output and prepare
 * data. Knob settings live in a KnobConverter, and functions whose non-travel options are all
 * defaults share one converter per travel multiplier, scale and linking behaviour through a
 * static, locked dictionary. Changing TravelMultiplier first swaps a shared converter for a
 * private copy. GetLinkedInputValue picks factor, offset or locked linking, resolving Auto from
 * the function's grouping type, and wraps results into the range when rotation is infinite.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Maths;

namespace PRIRORA.GenericFunctionLib
{
    public class KnobGenericAssignerFunction : GenericAssignerFunction
    {
        /// <summary>
        /// One trace source for the class, used for the error messages logged before throws or
        /// fall-backs.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource(nameof(KnobGenericAssignerFunction));
        /// <summary>
        /// Cache of shared converters keyed by travel multiplier, scale and linking behaviour;
        /// entries are only added, never removed, and every read or write holds InstancesLock.
        /// </summary>
        private static readonly Dictionary<SharedConverterKey, KnobConverter> Instances = new Dictionary<SharedConverterKey, KnobConverter>();
        private static readonly object InstancesLock = new object();

        //Flag whether or not this function's input value increases when the Knob function rotates clockwise (true) or anti-clockwise (false)
        protected const bool DefaultInverted = false;
        /// <summary>
        /// These defaults also decide sharing: a converter is shared only when every option outside
        /// the key matches them.
        /// </summary>
        protected const double DefaultTravelMultiplier = 1.0;
        protected const ScaleType DefaultScaleType = ScaleType.Linear;
        protected const LinkBehaviour DefaultLinkingBehaviour = LinkBehaviour.Auto;
        protected const bool DefaultInfiniteRotation = false;
        protected const bool DefaultTopDownVerticalTravel = false;
        protected const double DefaultSkew = 1.0;

        #region Constructors

        /// <summary>
        /// A function gets the shared converter only if it is not inverted, has no acceleration
        /// limits (both NaN), and keeps default infinite rotation, top-down travel and skew; any
        /// other option gets a private converter. For example, two knobs with multiplier 1.0,
        /// linear scale and Auto linking but nothing else set hold the same converter object.
        /// </summary>
        public KnobGenericAssignerFunction(FunctionId functionId, DisplayAs displayAs, string[] legends,
            RealGenericFunction genFunc, bool inverted = DefaultInverted, ScaleType scale = DefaultScaleType,
            double accelerateBelow = double.NaN, double accelerateAbove = double.NaN,
            double travelMultiplier = DefaultTravelMultiplier, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LinkBehaviour linkingBehaviour = DefaultLinkingBehaviour,
            bool infiniteRotation = DefaultInfiniteRotation, bool topDownVerticalTravel = DefaultTopDownVerticalTravel, double skew = DefaultSkew)
            : base(functionId, displayAs, legends, genFunc, displayUnits)
        {
            if (!inverted && double.IsNaN(accelerateBelow) && double.IsNaN(accelerateAbove) &&
                (infiniteRotation == DefaultInfiniteRotation) && (topDownVerticalTravel == DefaultTopDownVerticalTravel) && (skew == DefaultSkew))
            {
                _converter = GetSharedConverter(travelMultiplier, scale, linkingBehaviour);
            }
            else
            {
                _converter = new KnobConverter(inverted, accelerateBelow, accelerateAbove, travelMultiplier, scale, linkingBehaviour, infiniteRotation, topDownVerticalTravel, skew);
            }
        }

        /// <summary>
        /// Builds the FunctionId from name, regularity, regular and index, then defers to the
        /// FunctionId constructor, so the sharing rule is the same.
        /// </summary>
        public KnobGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            DisplayAs displayAs, string[] legends, RealGenericFunction genFunc,
            bool inverted = DefaultInverted, ScaleType scale = DefaultScaleType,
            double accelerateBelow = double.NaN, double accelerateAbove = double.NaN,
            double travelMultiplier = DefaultTravelMultiplier, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LinkBehaviour linkingBehaviour = DefaultLinkingBehaviour,
            bool infiniteRotation = DefaultInfiniteRotation, bool topDownVerticalTravel = DefaultTopDownVerticalTravel, double skew = DefaultSkew)
            : this(new FunctionId(name, regularity, regular, index),
                displayAs, legends, genFunc,
                inverted, scale, accelerateBelow, accelerateAbove,
                travelMultiplier, displayUnits, linkingBehaviour, infiniteRotation, topDownVerticalTravel, skew)
        {
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Each knob setting is read straight from the converter, so a replaced converter takes
        /// effect at once.
        /// </summary>
        public bool Inverted => _converter.Inverted;
        public ScaleType Scale => _converter.Scale;
        public LinkBehaviour LinkingBehaviour => _converter.LinkingBehaviour;
        public bool InfiniteRotation => _converter.InfiniteRotation;
        public bool TopDownVerticalTravel => _converter.TopDownVerticalTravel;

        public double AccelerateBelow => _converter.AccelerateBelow;
        public double AccelerateAbove => _converter.AccelerateAbove;

        public double Skew => _converter.Skew;

        /// <summary>
        /// Only TravelMultiplier can change after construction; the rest are fixed by the
        /// converter's get-only properties.
        /// </summary>
        public double TravelMultiplier
        {
            get => _converter.TravelMultiplier;
            set
            {
                // The lock keeps the membership check, the clone and the write atomic against
                // other threads calling GetSharedConverter or this setter.
                lock (InstancesLock)
                {
                    //If you edit a converter, it has to belong only to this class, so clone it if it 
                    //is shared
                    if (Instances.Values.Contains(_converter))
                    {
                        // Contains compares by reference, because KnobConverter does not override
                        // Equals. Writing to a shared converter would change every function that
                        // holds it and leave the cached object out of step with its key, so a
                        // private copy is made first.
                        _converter = new KnobConverter(_converter);
                    }

                    _converter.TravelMultiplier = value;
                }

                // Called after the lock is released, with the converter already holding the new
                // multiplier.
                PrepareAgain();
            }
        }

        private KnobConverter _converter;

        /// <summary>
        /// Returns the cached converter for an equal key, or creates one with the same fixed
        /// defaults the constructor tested for and stores it, all under the lock so two threads
        /// cannot add the same key twice.
        /// </summary>
        private static KnobConverter GetSharedConverter(double travelMultiplier, ScaleType scale,
            LinkBehaviour linkingBehaviour)
        {
            KnobConverter answer;
            lock (InstancesLock)
            {
                SharedConverterKey key = new SharedConverterKey(travelMultiplier, scale, linkingBehaviour);
                if (!Instances.TryGetValue(key, out answer))
                {
                    answer = new KnobConverter(false, double.NaN, double.NaN, travelMultiplier, scale, linkingBehaviour, false, false, 1.0);
                    Instances.Add(key, answer);
                }
            }

            return answer;
        }

        #endregion

        #region GenericAssignerFunction Members

        /// <summary>
        /// Clamps the raw linked input to the grouped range of the real generic function. For
        /// example, with GroupedMin 0 and GroupedMax 10, an input of 12 gives 10, -2 gives 0 and 4
        /// gives 4. A NaN input sets ignoreAction, yields GroupedMin and raises an assertion. It
        /// throws if the input is not a RealValueEventArgs or the function is not a
        /// RealGenericFunction.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue,
            ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ignoreAction = false;

            RealValueEventArgs val = linkedRawInputVal as RealValueEventArgs;
            if (val == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not a RealValueEventArgs");
                Log.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);

                throw new ArgumentOutOfRangeException(nameof(linkedRawInputVal), linkedRawInputVal,
                    "linkedRawInputVal is not a RealValueEventArgs");
            }

            var genFunc = GenericFunction as RealGenericFunction;
            if (genFunc == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "genericFunc isn't a RealGenericFunction - Not limiting range");
                throw new InvalidOperationException("genericFunc isn't a RealGenericFunction");
            }

            double requestedValue;

            if (double.IsNaN(val.RealValue))
            {
                ignoreAction = true;
                requestedValue = genFunc.GroupedMin;
                PriroraAssert.Assert(false, "KnobGenericAssignerFunction.AssignerAction: linkedRawInputVal contains NaN.");
            }
            else if (val.RealValue > genFunc.GroupedMax)
            {
                requestedValue = genFunc.GroupedMax;
            }
            else if (val.RealValue < genFunc.GroupedMin)
            {
                requestedValue = genFunc.GroupedMin;
            }
            else
            {
                requestedValue = val.RealValue;
            }

            return new RealValueEventArgs(requestedValue);
        }

        /// <summary>
        /// Pairs the real value of currentDisplayVal with that of currentVal in one
        /// DisplayRealValueEventArgs; if either is not real, it logs and returns currentDisplayVal
        /// unchanged.
        /// </summary>
        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal,
            ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            RealValueEventArgs grouped = currentDisplayVal as RealValueEventArgs;
            RealValueEventArgs ungrouped = currentVal as RealValueEventArgs;

            ValueEventArgs returnValue;
            if (grouped == null || ungrouped == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ConvertToOutput called, but value isn't RealValueEventArgs {0} {1}", currentDisplayVal.GetType(), currentVal.GetType());

                returnValue = currentDisplayVal;
            }
            else
            {
                returnValue = new DisplayRealValueEventArgs(grouped.RealValue, ungrouped.RealValue);
            }

            return returnValue;
        }

        /// <summary>
        /// Reuses PrepareData when it is already a RealPrepareEventArgs, so a derived class can set
        /// up its own object before calling this; otherwise it replaces it. It then copies range,
        /// scaled range and every knob setting into it before the base adds its own part.
        /// </summary>
        protected override void CollatePrepareData()
        {
            RealPrepareEventArgs rped = PrepareData as RealPrepareEventArgs;
            if (rped == null)
            {
                rped = new RealPrepareEventArgs();
                PrepareData = rped;
            }

            rped.TravelMin = ((RealGenericFunction)GenericFunction).GroupedMin; //0 current
            rped.TravelMax = ((RealGenericFunction)GenericFunction).GroupedMax; //Full scale
            rped.TravelMultiplier = TravelMultiplier;
            rped.TravelInverted = Inverted;
            rped.MappingScale = Scale;
            rped.AccelerateBelow = AccelerateBelow;
            rped.AccelerateAbove = AccelerateAbove;
            rped.ScaledMin = ((RealGenericFunction)GenericFunction).MinScaledValue;
            rped.ScaledMax = ((RealGenericFunction)GenericFunction).MaxScaledValue;
            rped.InfiniteRotation = InfiniteRotation;
            rped.TopDownVerticalTravel = TopDownVerticalTravel;
            rped.Skew = Skew;

            base.CollatePrepareData();
        }

        /// <summary>
        /// Calculate the inputs new displayvalue whether we are linked, or using offsets.
        /// </summary>
        /// <returns>The adjusted value.</returns>
        /// <param name="inputFunctionPreviousDisplayValue">Input function previous display value.</param>
        /// <param name="inputFunctionNewDisplayValue">Input function new display value.</param>
        /// <param name="inputFunctionNewUngroupedValue">Input function new ungrouped value.</param>
        /// <param name="rawInputValue">Raw input value.</param>
        protected override ValueEventArgs GetLinkedInputValue(ValueEventArgs inputFunctionPreviousDisplayValue,
            ValueEventArgs inputFunctionNewDisplayValue, ValueEventArgs inputFunctionNewUngroupedValue,
            ValueEventArgs rawInputValue)
        {
            // Falls back to the new display value unchanged when the inputs or the current value
            // are not real.
            var answer = inputFunctionNewDisplayValue;
            var inputVal = rawInputValue as InputRealValueEventArgs;
            // In relative mode the raw controller value is handed on untouched, and none of the
            // linking or wrapping below applies.
            if (inputVal != null && inputVal.LinkingMode == RealValueLinkingMode.Relative)
            {
                //This linking mode returns the raw controller values!!!!!!!
                //It's OK to return throughbox relative linking values and have the GetLinkedInputValue function for
                //throughbox handle it. This is nicer as the source type doesn't have to know about how much of a limit
                //to apply. The downside is the MA in MSPC has to have a special case
                answer = rawInputValue;
            }
            else
            {
                var oldInput = inputFunctionPreviousDisplayValue as RealValueEventArgs;
                var newInput = inputFunctionNewDisplayValue as RealValueEventArgs;
                var current = GenericFunction.CurrentDisplayValue as RealValueEventArgs;

                if (oldInput == null || newInput == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "GetLinkedInputValue called, but value isn't RealValueEventArgs {0} {1}.", inputFunctionPreviousDisplayValue.GetType(), inputFunctionNewDisplayValue.GetType());
                }
                else if (current == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "GetLinkedInputValue called but function's value isn't RealValueEventArgs {0}.", GenericFunction.CurrentDisplayValue.GetType());
                }
                else
                {
                    var originalInputVal = oldInput.RealValue;
                    var newInputVal = newInput.RealValue;
                    var currentFunctionValue = current.RealValue;

                    double newFunctionValue;

                    // Auto resolves per call: Factor when the function's grouping is a
                    // FactorRelativeMasterSlaveGenericGrouping, otherwise Offset.
                    LinkBehaviour linkBehaviour = LinkingBehaviour;
                    if (linkBehaviour == LinkBehaviour.Auto)
                    {
                        if (GenericFunction.GenericGrouping is FactorRelativeMasterSlaveGenericGrouping)
                        {
                            linkBehaviour = LinkBehaviour.Factor;
                        }
                        else
                        {
                            linkBehaviour = LinkBehaviour.Offset;
                        }
                    }

                    if (linkBehaviour == LinkBehaviour.Locked) // No Links
                    {
                        // Locked linking ignores the current function value and takes the new
                        // input as it is.
                        newFunctionValue = newInputVal;
                    }
                    else if (linkBehaviour == LinkBehaviour.Factor) // Factor Linked
                    {
                        //Behaviour required due to:
                        //a) 0/0 = NaN
                        //b) When your functionvalue has been jiggled forwards, for serial links of inputs it is then dragged backwards
                        //   you might be in the dead-band (more than one source that could be drag value) then it's undesirable to factor
                        //   you want to stay at 0% until you've gone backwards more than the dead-band jiggled forwards.

                        PriroraAssert.Assert(originalInputVal != 0); //Can't divide 0
                        // When the old value is zero the function value stays where it is instead
                        // of dividing by zero, which would give an infinite or NaN result.
                        if (originalInputVal == 0)
                        {
                            newFunctionValue = currentFunctionValue;
                        }
                        else
                        {
                            // Scales the current value by the ratio of new to old input; for
                            // example current 4, old input 2 and new input 3 give 4 × 1.5 = 6.
                            newFunctionValue = currentFunctionValue * (newInputVal / originalInputVal);
                        }
                    }
                    else //Offset Linked
                    {
                        PriroraAssert.Assert(linkBehaviour == LinkBehaviour.Offset);

                        // Adds the input's change to the current value; for example current 4, old
                        // input 2 and new input 3 give 5.
                        double inputValueDelta = newInputVal - originalInputVal; //Delta in "1-10" [dbunits] or 0->10v
                        newFunctionValue = currentFunctionValue + inputValueDelta;
                    }

                    if (InfiniteRotation)
                    {
                        var rKGenFunc = GenericFunction as RealGenericFunction;
                        if (rKGenFunc != null)
                        {
                            double min = rKGenFunc.GroupedMin;
                            double max = rKGenFunc.GroupedMax;

                            // The test is strict, so a value exactly at min or max is kept as is;
                            // only values outside the range are wrapped.
                            if (newFunctionValue < min || newFunctionValue > max)
                            {
                                // Shifts to a zero-based offset, takes it modulo the range width
                                // and shifts back; for example with min 0 and max 10, a value of
                                // 12 becomes 2.
                                newFunctionValue = ModMathsUtils.PositiveMod((newFunctionValue - min), (max - min)) + min;
                            }
                        }
                    }

                    answer = new RealValueEventArgs(newFunctionValue);
                }
            }

            return answer;
        }

        #endregion

        /// <summary>
        /// Auto, Factor, Offset and Locked select the branches of GetLinkedInputValue; Independent
        /// shares Locked's value, so the two compare equal.
        /// </summary>
        public enum LinkBehaviour
        {
            Auto,
            Factor,
            Offset,
            Locked,
            // The name this version's knobs use for an unlinked value: each takes the input as it is.
            Independent = Locked
        }

        /// <summary>
        /// Holds one knob's settings. All are fixed at construction except TravelMultiplier, which
        /// is only written on a private copy, because instances may be shared between functions.
        /// </summary>
        private class KnobConverter
        {
            public KnobConverter(bool inverted = DefaultInverted, double accelerateBelow = double.NaN, double accelerateAbove = double.NaN, double travelMultiplier = DefaultTravelMultiplier, ScaleType scale = DefaultScaleType, LinkBehaviour linkingBehaviour = DefaultLinkingBehaviour, bool infiniteRotation = DefaultInfiniteRotation, bool topDownVerticalTravel = DefaultTopDownVerticalTravel, double skew = DefaultSkew)
            {
                Inverted = inverted;
                AccelerateBelow = accelerateBelow;
                AccelerateAbove = accelerateAbove;
                TravelMultiplier = travelMultiplier;
                Scale = scale;
                LinkingBehaviour = linkingBehaviour;
                InfiniteRotation = infiniteRotation;
                TopDownVerticalTravel = topDownVerticalTravel;
                Skew = skew;
            }
            /// <summary>
            /// Copies every setting into a new object, giving a function a converter of its own
            /// that matches the shared one.
            /// </summary>
            public KnobConverter(KnobConverter other) : this(other.Inverted, other.AccelerateBelow, other.AccelerateAbove, other.TravelMultiplier, other.Scale, other.LinkingBehaviour, other.InfiniteRotation, other.TopDownVerticalTravel, other.Skew)
            {
            }

            public bool Inverted { get; }
            public double AccelerateBelow { get; }
            public double AccelerateAbove { get; }
            public double TravelMultiplier { get; set; }
            public ScaleType Scale { get; }
            public LinkBehaviour LinkingBehaviour { get; }
            public bool InfiniteRotation { get; }
            public bool TopDownVerticalTravel { get; }
            public double Skew { get; }

        }

        /// <summary>
        /// Dictionary key with value equality over the three shared settings, so equal settings
        /// find the same cached converter.
        /// </summary>
        private class SharedConverterKey : IEquatable<SharedConverterKey>
        {
            private double TravelMultiplier { get; }
            private ScaleType Scale { get; }
            private LinkBehaviour LinkingBehaviour { get; }


            public SharedConverterKey(double travelMultiplier, ScaleType scale, LinkBehaviour linkingBehaviour)
            {
                TravelMultiplier = travelMultiplier;
                Scale = scale;
                LinkingBehaviour = linkingBehaviour;
            }

            public bool Equals(SharedConverterKey other)
            {
                return other != null && (TravelMultiplier == other.TravelMultiplier && Scale == other.Scale && LinkingBehaviour == other.LinkingBehaviour);
            }

            public override bool Equals(object other)
            {
                if (other == null)
                {
                    return false;
                }

                SharedConverterKey rhd = other as SharedConverterKey;
                return rhd != null && Equals(rhd);
            }

            public override int GetHashCode()
            {
                // XOR of the three hashes keeps equal keys on equal hashes, which the dictionary
                // requires alongside Equals.
                return TravelMultiplier.GetHashCode() ^ Scale.GetHashCode() ^ LinkingBehaviour.GetHashCode();
            }
        }
    }
}
