/*
 * Maps each meter display type, and for signal meters a scale choice, to an ascending table of dB
 * labels. It converts between a dB level and a 0..1 fill by interpolating linearly between
 * neighbouring labels, so every labelled interval takes the same share of the meter whatever its
 * width in dB. GetScaledDeltaDb uses the same table's change points and delta scales to scale the
 * per-update attack or release step according to where the current level sits. Signal types follow
 * the global MeterSettings scale unless a scale is passed explicitly. A static constructor counts
 * scale-change events so callers can notice that the labels may have changed.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib;
using static PRIRORA.NetworkTypes.Enums.Displays.MeterScale;
using static PRIRORA.MeterSlotsLib.TempestMeterConstants;

namespace PRIRORA.MeterSlotsLib
{
    public static class MeterTableScale
    {
        
        /// <summary>
        /// Every label array is in ascending dB order, because GetMeterFill and GetScaledDeltaDb
        /// locate levels with Array.BinarySearch, which needs sorted input.
        /// </summary>
        private static readonly MeterScaleData SignalOrOverview = new MeterScaleData(
                                                    new double[] { -42, -36, -24, -18, -12, -6, -3, 0 });
        /// <summary>
        /// This matches SignalOrOverview except for a -60 bottom label, so the first of its seven
        /// intervals spans 24 dB. For example, -48 dB gives a fill of (0 + 12/24)/7, about 0.071.
        /// </summary>
        private static readonly MeterScaleData SignalOrOverviewShift = new MeterScaleData(
                                                    new double[] { -60, -36, -24, -18, -12, -6, -3, 0 });
        private static readonly MeterScaleData SignalLarge = new MeterScaleData(
        new double[]
        {
            -42, -36, -30,
            -24, -20, -18,
            -15, -12, -9,
            -6, -3, -2,
            -1, 0
        });

        private static readonly MeterScaleData SignalLargeShift = new MeterScaleData(
        new double[]
        {
            -60, -48, -36, 
            -24, -20, -18, 
            -15, -12, -9,
            -6, -3, -2, 
            -1, 0
        });

        private static readonly MeterScaleData SignalOverload = new MeterScaleData(
                    new double[] { -42, -36, -24, -18, -12, -6, -3, 0, 3, 6 });

        private static readonly MeterScaleData CompressorSmall = new MeterScaleData(
                    new double[] { -24, -18, -12, -6, -3, 0 });

        private static readonly MeterScaleData CompressorLarge = new MeterScaleData(
                    new double[] { -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0 });

        /// <summary>
        /// This table is a plain array rather than MeterScaleData, so GetMeterScaleData returns
        /// null for BiDirectional. Only Labels returns this table, and GetScaledDeltaDb falls back
        /// to the unscaled delta for that type.
        /// </summary>
        private static readonly double[] Bidirectional = { 0, 3, 6, 12, 18, 24 };

        private static readonly MeterScaleData Fenledex = new MeterScaleData(
                new double[] { 20, 40, 60, 80, 100, 120, 140 });

        private static readonly MeterScaleData FenledexFs = new MeterScaleData(
                new double[] { -120, -100, -80, -60, -40, -20, 0 });

        private static readonly MeterScaleData AutoGain = new MeterScaleData(
                    new double[] { -42, -36, -24, -18, -12, -6, -3, 0 });

        private static readonly MeterScaleData PhaseScopeSignal = new MeterScaleData(
                    new double[] { -60, -42, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0 });

        private static readonly MeterScaleData BroadcastSignal = new MeterScaleData(
                    new double[] { -60, -50, -40, -30, -18, -12, -6, -3, 0 });

        private static readonly MeterScaleData BlitsProgressBar = new MeterScaleData(
                    new double[] { -60, -50, -40, -30, -18, -12, -6, -3, 0 });

        private static readonly MeterScaleData PathAutoMix = new MeterScaleData(
                    new double[] { -18, -12, -6, -3, 0 });

        private static readonly MeterScaleData SmallRangeBroadcastSignal = new MeterScaleData(
                    new double[] { -24, -18, -15, -12, -9, -6, -4.5, -3, -1.5, 0 });

        private static readonly MeterScaleData LufsPlus9 = new MeterScaleData(
                    new double[] { -45, -42, -39, -36, -32, -28, -23,
                                    -18, -15, -12, -9, -6, -3, 0, 3, 6, 9 });

        /// <summary>
        /// With 34 labels the fill is split into 33 equal steps, so each 1.5 or 2.5 dB interval
        /// gets about 3% of the meter.
        /// </summary>
        private static readonly MeterScaleData LufsPlus18 = new MeterScaleData(new double[] {
                            -38.0, -36.0, -34.0, -32.0, -30.0, -28.0, -25.5,
                            -23.0, -20.5, -18.0, -16.5, -15.0, -13.5, -12.0, -10.5,
                            -9.0, -7.5, -6.0, -4.5, -3.0, -1.5, 0.0, 1.5, 3.0,
                            4.5, 6.0, 7.5, 9.0, 10.5, 12.0, 13.5, 15.0, 16.5, 18.0
                             });

        private static readonly MeterScaleData TruePeak = new MeterScaleData(
                    new double[] { -60, -50, -40, -38, -36, -32, -28, -24.5,
                        -21, -18, -15, -12, -9, -6, -3, 0, 3 });

        private static readonly MeterScaleData BbcPpm = new MeterScaleData(
                    new double[] { -44.702701, -30, -26, -22, -18, -14, -10, -6, 5.027026 });

        private static readonly MeterScaleData TruePeakFs = new MeterScaleData(
                    new double[] { -24, -20, -16, -12, -8, -4, 0 });

        private static readonly MeterScaleData PerCorrectPmp = new MeterScaleData(
                    new double[] { -32, -18, -12, -8, -4, -2, 0 });
        private static readonly MeterScaleData MeterToolsLevel = new MeterScaleData(
                    new double[] { -42, -36, -30, -24, -18, -12, -6, 0 });

        private static readonly MeterScaleData MeterToolsDuckLevel = new MeterScaleData(
                    new double[] { -42, -36, -30, -24, -18, -12, -6, 0, 6, 12 });

        private static readonly MeterScaleData MeterToolsGainReduction = new MeterScaleData(
                    new double[] { -42, -36, -30, -24, -18, -12, -6, 0 });

        static MeterTableScale()
        {
            // The static constructor runs once, before the class is first used. The static handler
            // stays subscribed to the singleton from then on.
            Singleton<MeterSettings>.Instance.SignalMeterScaleChanged += OnSignalMeterScaleChanged;
        }

        /// <summary>
        /// Externally visible value, increases whenever the scale changes.
        /// </summary>
        public static int MeterScaleChangedSequenceNumber { get; private set; }

        private static void OnSignalMeterScaleChanged(object sender, EventArgs e)
        {
            // The handler only counts events. A caller can compare a saved value with the current
            // one to learn whether the scale changed since it last read the labels.
            MeterScaleChangedSequenceNumber++;
        }

        public static double GetScaledDeltaDb(bool inAttackPhase, double curDb, MeterDisplayType meterType,
                        MeterScale? meterScale = null,
                        double? attackDeltaDb = null, double? releaseDeltaDb = null)
        {
            // Explicit attack or release deltas take precedence over the global MeterSettings
            // values.
            double deltaBase = inAttackPhase
                        ? (attackDeltaDb ?? Singleton<MeterSettings>.Instance.AttackDelta)
                        : (releaseDeltaDb ?? Singleton<MeterSettings>.Instance.ReleaseDelta);


            var inData = GetMeterScaleData(meterType, meterScale);

            // Display types without a scale table, including BiDirectional, get the base step with
            // no scaling.
            if (inData == null)
            {
                return deltaBase;
            }
            var  scaleChangePoints = inData.ScaleChangePoints;
            var deltaScales = inData.DeltaScales;

            if (meterType == MeterDisplayType.SignalOverview)
            {
                // SignalOverview ignores both the passed deltas and the global settings and uses
                // the fixed overview rates from TempestMeterConstants.
                deltaBase = inAttackPhase ? OverviewAttackDelta : OverviewReleaseDelta;
            }

            double scaleFactor = 1;
            // An exact match uses that point's scale, and a level between points uses the scale of
            // the point below it. A level above the last point uses the last scale. For change
            // points -40 and -20, a level of -30 gives BinarySearch -2, so ~ yields 1, then 0, and
            // deltaScales[0] applies.
            var index = Array.BinarySearch(scaleChangePoints, curDb);
            if (index < 0)
            {
                // A result of -1 means curDb is below the first change point, so the factor stays
                // 1.
                if (index != -1)
                {
                    index = ~index;
                    index--;
                    scaleFactor = deltaScales[index];
                }
            }
            else
            {
                scaleFactor = deltaScales[index];
            }

            return deltaBase * scaleFactor;
        }

        /// <summary>
        /// Function to take a dB value and a meter
        /// display type and return the relative fill on a scale from 0 to 1.
        /// Does the job of computing intermediate values not covered by the labels.
        /// Returns a double value between 0 and 1.
        /// </summary>
        /// 
        public static double GetMeterFill(double dbLevel, MeterDisplayType meterType, MeterScale? meterScale = null)
        {
            // meterType must have a label table; otherwise Labels returns null and reading Length
            // throws.
            var labels = Labels(meterType, meterScale);

            // BiDirectional meters mirror negative levels, so -6 and +6 fill the same amount.
            if (meterType == MeterDisplayType.BiDirectional && dbLevel < 0.0)
            {
                dbLevel = -1.0 * dbLevel;
            }

            var maxIndex = labels.Length - 1;

            // Example with the SignalOrOverview labels: -9 dB falls between -12 (index 4) and -6
            // (index 5). BinarySearch returns ~5, which gives index 4, and the fill is (4 +
            // 3/6)/7, about 0.643.
            var index = Array.BinarySearch(labels, dbLevel);

            double retVal;

            if (index < 0)
            {
                if (index == -1)
                {
                    // A level below the lowest label gives an empty meter.
                    retVal = 0;
                }
                else
                {
                    index = ~index;
                    index--;

                    // A level above the top label gives an insertion point equal to Length, so the
                    // index becomes maxIndex and the meter is full.
                    if (index == maxIndex)
                    {
                        retVal = 1.0;
                    }
                    else
                    {
                        var labelIndex = labels[index];
                        var labelIndexOne = labels[index + 1];

                        retVal = (index + (dbLevel - labelIndex) / (labelIndexOne - labelIndex)) / maxIndex;
                    }
                }
            }
            else
            {
                // An exact label match lands on an even step. For SignalOrOverview, -42 maps to 0,
                // -18 to 3/7 and 0 to 1.
                retVal = (index) / (double)(maxIndex);
            }

            if (IsInverted(meterType))
            {
                // Gain-reduction style meters fill from the top. For CompressorSmall, -24 dB gives
                // 1 and 0 dB gives 0.
                return (1.0 - retVal);
            }

            return retVal;
        }

        /// <summary>
        /// This is an extension method; exactly these six display types are drawn inverted.
        /// </summary>
        public static bool IsInverted(this MeterDisplayType meterType)
        {
            return ((meterType == MeterDisplayType.CompressorLarge)
                  || (meterType == MeterDisplayType.CompressorSmall)
                  || (meterType == MeterDisplayType.CompressorSmallRangeWithBroadcastSignalResolution)
                     || (meterType == MeterDisplayType.BusComp)
                     || (meterType == MeterDisplayType.GenericGainReductionNeedle)
                     || (meterType == MeterDisplayType.PrimarySourceExpanderGainReduction)
                   );
        }

        /// <summary>
        /// A reverse scan implementation of <see cref="GetMeterFill"/>.
        /// </summary>
        public static double GetDb(double signalLevelProp, MeterDisplayType meterType, MeterScale? meterScale = null)
        {

            // Unlike GetMeterFill, no inversion or BiDirectional mirroring is applied here. The
            // proportion is always measured from the lowest label upward.
            var labels = Labels(meterType, meterScale);

            var scaleCount = labels.Length;

            // Example with SignalOrOverview, which has 8 labels: 0.5 scales to 3.5, giving lower
            // index 3 (-18) and upper index 4 (-12), so the result is -18 + 6 * 0.5 = -15.
            // Proportions that place the index outside 0..Length-1 index outside the array.
            int lowerLabelIndex = (int)Math.Floor(signalLevelProp * (scaleCount - 1));

            if (lowerLabelIndex == (scaleCount - 1))
            {
                // A proportion of exactly 1 (or just above it) lands on the top label, which is
                // returned directly so that index + 1 is never read.
                return labels[lowerLabelIndex];
            }
            var lowerLabel = labels[lowerLabelIndex];
            var upperLabel = labels[lowerLabelIndex + 1];

            return lowerLabel + (upperLabel - lowerLabel) * ((signalLevelProp * (scaleCount - 1)) - lowerLabelIndex);

        }

        public static MeterScaleData GetMeterScaleData(MeterDisplayType meterDisplayType,
                                                   MeterScale? meterScale = null)
        {
            // Every case returns a shared static table instance; any type not listed gets null.
            switch (meterDisplayType)
            {
                case MeterDisplayType.SignalSmall:
                case MeterDisplayType.SignalOverview:
                    // An explicit scale argument overrides the global setting, and only LiveSignalMinus60Sensitivity
                    // selects the variant with a -60 dB bottom.
                    if ((meterScale ?? Singleton<MeterSettings>.Instance.SignalMeterScale) != LiveSignalMinus60Sensitivity)
                    {
                        return SignalOrOverview;
                    }
                    else
                    {
                        return SignalOrOverviewShift;
                    }

                case MeterDisplayType.SignalLarge:
                    // The same scale rule as for the small and overview signal meters applies
                    // here.
                    if ((meterScale ?? Singleton<MeterSettings>.Instance.SignalMeterScale) != LiveSignalMinus60Sensitivity)
                    {
                        return SignalLarge;
                    }
                    else
                    {
                        return SignalLargeShift;
                    }

                case MeterDisplayType.CompressorLarge:
                    return CompressorLarge;

                case MeterDisplayType.CompressorSmall:
                    return CompressorSmall;

                case MeterDisplayType.SignalOverloadable:
                    return SignalOverload;

                case MeterDisplayType.Fenledex:
                    return Fenledex;

                case MeterDisplayType.FenledexFs:
                    return FenledexFs;

                case MeterDisplayType.AutoGain:
                    return AutoGain;

                case MeterDisplayType.PhaseScopeSignal:
                    return PhaseScopeSignal;

                case MeterDisplayType.BroadcastSignal:
                    return BroadcastSignal;

                case MeterDisplayType.BlitsProgressBar:
                    return BlitsProgressBar;

                case MeterDisplayType.PathAutoMix:
                    return PathAutoMix;

                case MeterDisplayType.CompressorSmallRangeWithBroadcastSignalResolution:
                    return SmallRangeBroadcastSignal;

                case MeterDisplayType.LoudnessPlus9:
                    return LufsPlus9;

                case MeterDisplayType.LoudnessPlus18:
                    return LufsPlus18;

                case MeterDisplayType.TruePeak:
                    return TruePeak;

                case MeterDisplayType.BbcPpm:
                    return BbcPpm;

                case MeterDisplayType.BusComp:
                    // BusComp reuses the table named TruePeakFs, and the cases below likewise
                    // reuse tables whose names differ from their display types.
                    return TruePeakFs;

                case MeterDisplayType.GenericGainReductionNeedle:
                    return PerCorrectPmp;

                case MeterDisplayType.PrimarySourceExpanderLevel:
                    return MeterToolsLevel;

                case MeterDisplayType.PrimarySourceExpanderDuckLevel:
                    return MeterToolsDuckLevel;

                case MeterDisplayType.PrimarySourceExpanderGainReduction:
                    return MeterToolsGainReduction;

                default:
                    break;
            }
            // Callers that index the result directly, such as Labels-based fill and min/max, fail
            // on this null. The delta and string helpers check for it.
            return null;
        }

        public static double[] Labels(MeterDisplayType meterDisplayType, MeterScale? meterScale = null)
        {
            // BiDirectional is handled first because GetMeterScaleData has no table for it.
            if (meterDisplayType == MeterDisplayType.BiDirectional)
            {
                return Bidirectional;
            }
            return GetMeterScaleData(meterDisplayType, meterScale)?.ScaleLabels;
        }

        public static double MinScaleVal(MeterDisplayType meterDisplayType, MeterScale? meterScale = null)
        {
            // This throws for a display type with no table, because Labels then returns null.
            return Labels(meterDisplayType, meterScale)[0];
        }

        public static double MaxScaleVal(MeterDisplayType meterDisplayType, MeterScale? meterScale = null)
        {
            var labels = Labels(meterDisplayType, meterScale);
            return labels[labels.Length - 1];
        }

        public static string ScaleValuesAndLevelsAsString(MeterDisplayType meterDisplayType)
        {
            var retVal = "";
            // No scale is passed, so signal types use the current global scale.
            var labels = Labels(meterDisplayType);
            for (var i = 0; i < labels.Length; i++)
            {
                // This builds "label:fill" pairs joined by "|". For CompressorSmall it starts
                // "-24:1|-18:0.8", because that meter is inverted. Numbers are formatted with the
                // current culture.
                retVal += labels[i] + ":" + GetMeterFill(labels[i], meterDisplayType);
                if (i < labels.Length - 1)
                {
                    retVal += "|";
                }
            }
            return retVal;
        }

        public static string ChangePointsAsString(MeterDisplayType meterDisplayType)
        {
            var retVal = String.Empty;
            var meterData = GetMeterScaleData(meterDisplayType);

            // A display type without a table yields an empty string rather than an exception.
            if (meterData != null)
            {
                var changePoints = meterData.ScaleChangePoints;
                for (var i = 0; i < changePoints.Length; i++)
                {
                    retVal += changePoints[i];
                    if (i < changePoints.Length - 1)
                    {
                        retVal += "|";
                    }
                }
            }
            return retVal;

        }

        public static string DeltaScalesAsString(MeterDisplayType meterDisplayType)
        {
            var retVal = String.Empty;
            var meterData = GetMeterScaleData(meterDisplayType);

            // A display type without a table yields an empty string here too.
            if (meterData != null)
            {
                var deltaScales = meterData.DeltaScales;
                for (var i = 0; i < deltaScales.Length; i++)
                {
                    retVal += deltaScales[i];
                    if (i < deltaScales.Length - 1)
                    {
                        retVal += "|";
                    }
                }
            }
            return retVal;
        }
    }
}
