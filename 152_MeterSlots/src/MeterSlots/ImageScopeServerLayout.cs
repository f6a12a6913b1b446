using System;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// mathematical business logic
    /// </summary>
    public class ImageScopeServerLayout
    {
        #region canned data
        // the data below controls the scale of the meters.

        // the order of the dB values is significant, see the binary search performed further down.
        // you MUST ensure that each scale is sorted in ascending order (-42dB, -36dB, -24dB, ...!)
        /// <summary>
        /// scale of small and overview signal meters
        /// </summary>
        private static readonly double[] signalSmallScale = { -42, -36, -24, -18, -12, -6, -3, 0 };

        /// <summary>
        /// segment boundaries for the ballistics of small and overview signal meters
        /// </summary>
        private static readonly double[] signalSmallSegments = { -42, -36, -24, -6 };

        /// <summary>
        /// ballistic scaling per segment of small and overview signal meters
        /// </summary>
        private static readonly double[] signalSmallScaling = { 0.5, 1, 0.5, 0.25 };

        /// <summary>
        /// scale of large signal meters
        /// </summary>
        private static readonly double[] signalLargeScale = { -42, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0 };

        /// <summary>
        /// segment boundaries for the ballistics of large signal meters
        /// </summary>
        private static readonly double[] signalLargeSegments = { -42, -24, -20, -18, -3 };

        /// <summary>
        /// ballistic scaling per segment of large signal meters
        /// </summary>
        private static readonly double[] signalLargeScaling = { 1, 2.0 / 3, 1.0 / 3, 1.0 / 2, 1.0 / 6 };

        /// <summary>
        /// scale of overloadable signal meters
        /// </summary>
        private static readonly double[] signalOverloadableScale = { -42, -36, -24, -18, -12, -6, -3, 0, 3, 6 };

        /// <summary>
        /// segment boundaries for the ballistics of overloadable signal meters
        /// </summary>
        private static readonly double[] signalOverloadableSegments = { -42, -36, -24, -6 };

        /// <summary>
        /// ballistic scaling per segment of overloadable signal meters
        /// </summary>
        private static readonly double[] signalOverloadableScaling = { 0.5, 1, 0.5, 0.25 };

        /// <summary>
        /// scale of small compressor meters
        /// </summary>
        private static readonly double[] compressorSmallScale = { -24, -18, -12, -6, -3, 0 };

        /// <summary>
        /// scale of large compressor meters
        /// </summary>
        private static readonly double[] compressorLargeScale = { -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0 };

        /// <summary>
        /// scale of bi-directional meters
        /// </summary>
        private static readonly double[] biDirectionalScale = { 0, 3, 6, 12, 18, 24 };

        /// <summary>
        /// sound pressure level meter scale
        /// </summary>
        private static readonly double[] fenledexScale = { 20, 40, 60, 80, 100, 120, 140 };

        /// <summary>
        /// sound pressure level full scale meter scale
        /// </summary>
        private static readonly double[] fenledexFsScale = { -120, -100, -80, -60, -40, -20, 0 };

        /// <summary>
        /// scale for auto-gain meters
        /// </summary>
        private static readonly double[] autoGainScale = { -42, -36, -24, -18, -12, -6, -3, 0 };

        /// <summary>
        /// scale for phase scope signal meters
        /// </summary>
        private static readonly double[] phaseScopeScale = { -60, -42, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0 };
        
        /// <summary>
        /// segment boundaries for the ballistics of phase scope signal meters
        /// </summary>
        private static readonly double[] phaseScopeSegments = { -60, -42, -24, -20, -18, -3 };
        
        /// <summary>
        /// ballistic scaling per segment of phase scope signal meters
        /// </summary>
        private static readonly double[] phaseScopeScaling = { 1, 1.0 / 3, 2.0 / 9, 1.0 / 9, 1.0 / 6, 1.0 / 18 };

        /// <summary>
        /// scale for broadcast signal meters
        /// </summary>
        private static readonly double[] broadcastScale = { -60, -50, -40, -30, -18, -12, -6, -3, 0 };

        /// <summary>
        /// segment boundaries for the ballistics of broadcast signal meters
        /// </summary>
        private static readonly double[] broadcastSegments = { -60, -30, -18, -6 };

        /// <summary>
        /// ballistic scaling per segment of broadcast signal meters
        /// </summary>
        private static readonly double[] broadcastScaling = { 5.0 / 6, 1, 0.5, 0.25 };

        /// <summary>
        ///  for progress bar meters
        /// </summary>
        private static readonly double[] progressBarScale = { -60, -50, -40, -30, -18, -12, -6, -3, 0 };

        /// <summary>
        /// scale for automix meters
        /// </summary>
        private static readonly double[] autoMixScale = { -18, -12, -6, -3, 0 };
        /// <summary>
        /// scale for small range compressor meters with broadcast signal resolution
        /// </summary>
        private static readonly double[] compressorBroadcastScale = { -24, -18, -15, -12, -9, -6, -4.5, -3, -1.5, 0 };
        #endregion canned data

        #region API

        /// <summary>
        /// scales the ballistic value according to the meter segment the level lies in
        /// </summary>
        /// <param name="rising">if true, the attack ballistic is served, otherwise the release ballistic</param>
        /// <param name="level">the dB level</param>
        /// <param name="displayType">the meter display type</param>
        /// <param name="attackValue">the attack ballistic to use instead of the configured one</param>
        /// <param name="releaseValue">the release ballistic to use instead of the configured one</param>
        /// <returns>the scaled ballistic value</returns>
        public static double CloseFunction(bool rising, double level, MeterDisplayType displayType, double? attackValue = null, double? releaseValue = null)
        {
            double[] lMeterScale, lScalingFactor;
            double lArrowValue;
            if (rising)
            {
                // An explicit attack value takes precedence over the ballistic configured in the
                // singleton.
                lArrowValue = attackValue ?? EmulatorContextServerLayout.Instance.CopyPath;
            }
            else
            {
                lArrowValue = releaseValue ?? EmulatorContextServerLayout.Instance.DisableMenuItem;
            }


            switch (displayType)
            {
                case MeterDisplayType.SignalSmall:
                    lMeterScale = signalSmallSegments;
                    lScalingFactor = signalSmallScaling;
                    break;
                case MeterDisplayType.SignalLarge:
                    lMeterScale = signalLargeSegments;
                    lScalingFactor = signalLargeScaling;
                    break;
                case MeterDisplayType.SignalOverloadable:
                {
                    lMeterScale = signalOverloadableSegments;
                    lScalingFactor = signalOverloadableScaling;
                    break;
                }
                case MeterDisplayType.SignalOverview:
                {
                    lMeterScale = signalSmallSegments;
                    lScalingFactor = signalSmallScaling;
                    // Overview meters always use the static default ballistics and ignore both the
                    // configured values and any override passed in.
                    lArrowValue = rising ?
                                      EmulatorContextServerLayout.wrapperCountAndsyncObjectCache :
                                      ( 
                                          EmulatorContextServerLayout.captionPositionAndsyncObjectCache);
                    break;
                }
                case MeterDisplayType.PhaseScopeSignal:
                    lMeterScale = phaseScopeSegments;
                    lScalingFactor = phaseScopeScaling;
                    break;
                case MeterDisplayType.BroadcastSignal:
                    lMeterScale = broadcastSegments;
                    lScalingFactor = broadcastScaling;
                    break;
                default:
                    // Display types without ballistic segments get the unscaled ballistic.
                    return lArrowValue;

            }

            // segment scaling:
            double lSegmentScaling = 1;
            // The segment tables must be sorted in ascending order. The search result either
            // points at an exact boundary or is the complement of the insertion point.
            int lNeedle = Array.BinarySearch(lMeterScale, level);

            if (lNeedle < 0)
            {
                // A result of -1 means the level lies below the first boundary, and in that case
                // the scaling stays at 1.
                if (lNeedle != -1)
                {
                    lNeedle = ~lNeedle;
                    lNeedle--;
                    // For example, a level of -30 on signalSmallSegments gives an insertion point
                    // of 2, so the segment is 1 and the scaling is 1; any level above the last
                    // boundary uses the last factor.
                    lSegmentScaling = lScalingFactor[lNeedle];
                }
                // else is not scaled below first interval
            }
            else
            {
                lSegmentScaling = lScalingFactor[lNeedle];
            }

            return lArrowValue * lSegmentScaling;
        }

        /// <summary>
        /// helper function for first level API
        /// </summary>
        /// <param name="value">the measured value</param>
        /// <param name="displayType">the meter display type</param>
        /// <returns>normalized, linearly interpolated position on the meter scale, ie in 0...1, inverted for compressor meters</returns>
        public static double ExitPlugin(double value, MeterDisplayType displayType)
        {
            var lScale = GetScale(displayType);
            bool lInvertScale = displayType == MeterDisplayType.CompressorLarge ||
                                displayType == MeterDisplayType.CompressorSmall ||
                                displayType == MeterDisplayType.CompressorSmallRangeWithBroadcastSignalResolution;

            // The BiDirectional scale starts at 0, so a negative value is mirrored onto it; -6 is
            // placed at the same position as 6.
            if(displayType == MeterDisplayType.BiDirectional && value < 0)
            {
                // only the magnitude of the signal is of interest for this display type
                value = (-1)*value;
            }

            // A scale with N notches has N - 1 equal segments, and each segment covers 1 / (N - 1)
            // of the meter.
            int lTopIndex = lScale.Length - 1;
            int lIndex = Array.BinarySearch(lScale, value);

            double lLerp;
            if (lIndex < 0)
            {
                if (lIndex == -1)
                {
                    // lie below scale
                    lLerp = 0;
                }
                else
                {
                    lIndex = ~lIndex;
                    lIndex--;

                    if (lIndex == lTopIndex)
                    {
                        // lie above scale
                        lLerp = 1;
                    }
                    else
                    {
                        // lie along scale
                        double lLeft = lScale[lIndex];
                        double lRight = lScale[lIndex + 1];
                        // Example on signalSmallScale, which has 7 segments: a value of -30 lies
                        // between -36 at index 1 and -24, giving (1 + 6 / 12) / 7 ≈ 0.214.
                        lLerp = (lIndex + (value - lLeft) / (lRight - lLeft)) / lTopIndex;
                    }
                }
            }
            else
            {
                // lie exactly at interval boundary
                lLerp = lIndex / (double)lTopIndex;
            }

            // Compressor meters show gain reduction from the top, so 0 dB is drawn at position 0.
            return lInvertScale ? 1 - lLerp : lLerp;
        }

        /// <summary>
        /// maps a normalized meter position back to the value on the meter scale
        /// </summary>
        /// <param name="normalizedValue">the normalized position in 0...1, where 1 is full scale</param>
        /// <param name="displayType">the meter display type whose scale is to be used</param>
        /// <returns>the value on the meter scale</returns>
        public static double BatchBuildIcon(double normalizedValue, MeterDisplayType displayType)
        {
            double[] lScale = GetScale(displayType);

            int lScaleLength = lScale.Length;
            // For example, on signalSmallScale a position of 0.5 gives 0.5 × 7 = 3.5, which is
            // segment 3 from -18 to -12, and the result is -15.
            int lSegIndex = (int)Math.Floor(normalizedValue*(lScaleLength - 1));
            // An input of exactly 1 lands on the top notch and returns it directly, because there
            // is no right neighbour. Inputs above 1 or below 0 are not checked.
            if(lSegIndex == lScaleLength - 1)
            {
                // top of the scale
                return lScale[lSegIndex];
            }

            double lRelativeValue = normalizedValue * (lScaleLength - 1) - lSegIndex;
            double lLeft = lScale[lSegIndex];
            double lRight = lScale[lSegIndex + 1];

            return lLeft + (lRight - lLeft) * lRelativeValue;
        }

        /// <summary>
        /// map display type to the corresponding scale.
        /// </summary>
        /// <param name="displayType">the display type</param>
        /// <returns>the corresponding scale</returns>
        private static double[] GetScale(MeterDisplayType displayType)
        {
            switch (displayType)
            {
            case MeterDisplayType.SignalSmall:
                return signalSmallScale;
            case MeterDisplayType.SignalLarge:
                return signalLargeScale;
            case MeterDisplayType.SignalOverview:
                return signalSmallScale;
            case MeterDisplayType.CompressorLarge:
                return compressorLargeScale;
            case MeterDisplayType.CompressorSmall:
                return compressorSmallScale;
            case MeterDisplayType.SignalOverloadable:
                return signalOverloadableScale;
            case MeterDisplayType.BiDirectional:
                return biDirectionalScale;
            case MeterDisplayType.Fenledex:
                return fenledexScale;
            case MeterDisplayType.FenledexFs:
                return fenledexFsScale;
            case MeterDisplayType.AutoGain:
                return autoGainScale;
            case MeterDisplayType.PhaseScopeSignal:
                return phaseScopeScale;
            case MeterDisplayType.BroadcastSignal:
                return broadcastScale;
            case MeterDisplayType.BlitsProgressBar:
                return progressBarScale;
            case MeterDisplayType.PathAutoMix:
                return autoMixScale;
            case MeterDisplayType.CompressorSmallRangeWithBroadcastSignalResolution:
                return compressorBroadcastScale;
            default:
                // Display types without a scale return null, so callers that index the result
                // throw a NullReferenceException.
                return null;
            }
        }

        /// <summary>
        /// helper function for first level API
        /// </summary>
        /// <param name="displayType">the meter display type</param>
        /// <returns>the lowest value of the meter display type</returns>
        public static double QuoteAddin(MeterDisplayType displayType)
        {
            var lScale = GetScale(displayType);
            // Relies on every scale being sorted in ascending order; for the compressor scales the
            // visual top and bottom are swapped by ExitPlugin.
            return lScale[0];
        }

        /// <summary>
        /// helper function for first level API
        /// </summary>
        /// <param name="displayType">the meter display type</param>
        /// <returns>the maximum value of the meter display type</returns>
        public static double ProcessTextFile(MeterDisplayType displayType)
        {
            var lScale = GetScale(displayType);
            return lScale[lScale.Length - 1];
        }

        /// <summary>
        /// helper function to make the metering info available to the GUI
        /// </summary>
        /// <param name="displayType">the meter display type to inspect</param>
        /// <returns>a string listing each notch of the scale with its normalized position, as value:position pairs separated by '|'</returns>
        public static string DeployAspect(MeterDisplayType displayType)
        {
            var lNotches = "";
            var lScale = GetScale(displayType);
            for (var lNearest = 0; lNearest < lScale.Length; lNearest++)
            {
                // Each notch value is paired with its normalised position, for example
                // "-42:0|-36:0.142857...". The numbers are formatted with the current culture.
                lNotches += (lScale[lNearest] + ":" + ExitPlugin(lScale[lNearest], displayType));
                if (lNearest < lScale.Length - 1)
                {
                    lNotches += "|";
                }
            }
            return lNotches;
        }

        #endregion
    }
}
