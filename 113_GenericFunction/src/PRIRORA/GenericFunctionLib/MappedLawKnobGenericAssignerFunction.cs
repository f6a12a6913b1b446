/*
 * Adds a mapped law to the knob assigner: lists of control reference points with their function
 * values, and flags that say whether the first and last sections hold a constant value. Its
 * constructors pass NaN acceleration limits and the default skew to the base, so a shared
 * converter is still used when the other options are defaults. CollatePrepareData writes the
 * mapping into a MappedLawRealPrepareEventArgs and then has the base fill in the travel and range
 * settings.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class MappedLawKnobGenericAssignerFunction : KnobGenericAssignerFunction
    {
        /// <summary>
        /// The list references are kept as given, with no copy and no check that the two lengths
        /// match; they reach the prepare data on every collation.
        /// </summary>
        private readonly IReadOnlyList<double> _mappedControlRefPoints;
        private readonly IReadOnlyList<double> _mappedFunctionValues;
        private readonly bool _firstSectionConstantValue;
        private readonly bool _lastSectionConstantValue;

        /// <summary>
        /// Builds the FunctionId from name, regularity, regular and index and defers to the
        /// FunctionId constructor.
        /// </summary>
        public MappedLawKnobGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            DisplayAs displayAs, string[] legends, RealGenericFunction genFunc,
            IReadOnlyList<double> mappedControlRefPoints, IReadOnlyList<double> mappedFunctionValues,
            bool firstSectionConstantValue = false, bool lastSectionConstantValue = false,
            bool inverted = DefaultInverted, ScaleType scale = DefaultScaleType, double travelMultiplier = DefaultTravelMultiplier, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LinkBehaviour linkingBehaviour = DefaultLinkingBehaviour, bool infiniteRotation = DefaultInfiniteRotation, bool topDownVerticalTravel = DefaultTopDownVerticalTravel)
            :this(new FunctionId(name, regularity, regular, index), displayAs, legends, genFunc, mappedControlRefPoints, mappedFunctionValues, firstSectionConstantValue, lastSectionConstantValue, inverted, scale, travelMultiplier, displayUnits, linkingBehaviour, infiniteRotation, topDownVerticalTravel)
        {
        }

        public MappedLawKnobGenericAssignerFunction(FunctionId functionId, DisplayAs displayAs, string[] legends, RealGenericFunction genFunc,
            IReadOnlyList<double> mappedControlRefPoints, IReadOnlyList<double> mappedFunctionValues,
            bool firstSectionConstantValue = false, bool lastSectionConstantValue = false,
            bool inverted = DefaultInverted, ScaleType scale = DefaultScaleType, double travelMultiplier = DefaultTravelMultiplier, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LinkBehaviour linkingBehaviour = DefaultLinkingBehaviour, bool infiniteRotation = DefaultInfiniteRotation, bool topDownVerticalTravel = DefaultTopDownVerticalTravel)
            : base(functionId, displayAs, legends, genFunc, inverted, scale, double.NaN, double.NaN, travelMultiplier, displayUnits, linkingBehaviour, infiniteRotation, topDownVerticalTravel)
        {
            _mappedControlRefPoints = mappedControlRefPoints;
            _mappedFunctionValues = mappedFunctionValues;
            _firstSectionConstantValue = firstSectionConstantValue;
            _lastSectionConstantValue = lastSectionConstantValue;
        }

        /// <summary>
        /// The mapped-law object is put in PrepareData before the base call, since the base reuses
        /// PrepareData only when it is a RealPrepareEventArgs. The mapping fields therefore survive
        /// only if this object passes that test; otherwise the base replaces it.
        /// </summary>
        protected override void CollatePrepareData()
        {
            MappedLawRealPrepareEventArgs mlrped = PrepareData as MappedLawRealPrepareEventArgs;
            if (mlrped == null)
            {
                mlrped = new MappedLawRealPrepareEventArgs();
                PrepareData = mlrped;
            }

            mlrped.MappedControlRefPoints = _mappedControlRefPoints;
            mlrped.MappedFunctionValues = _mappedFunctionValues;
            mlrped.FirstSectionConstantValue = _firstSectionConstantValue;
            mlrped.LastSectionConstantValue = _lastSectionConstantValue;

            base.CollatePrepareData();
        }
    }
}
