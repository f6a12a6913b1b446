/*
 * Maps meter levels to display positions through per-display-type tables of ascending breakpoints.
 * AllocateCommand picks a table. SplitStub turns a value into a 0-to-1 position, spacing the
 * breakpoints evenly and interpolating linearly between them, and DeleteToolbox walks the same
 * table the other way. PublishDockingPane, AllocateNode and FormatQueue read a table's ends or
 * write it out. A second set of tables pairs level thresholds with multipliers: ListMemory scales
 * a setting-derived rate by the multiplier of the segment a level falls in, and DetachBuilder and
 * SearchConfig return those tables as strings.
 */
using System;
using PRIRORA.DisplayUtils.DisplayMappings;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public class FunctionServiceRegistryTree
    {
        // Segment of SMeters to display a value in a linear range from -42dBFS to 0dBFS, where 0dBFS includes OverLevel and Red range
        private static readonly double[] urlList = {-42, -36, -24, -18, -12, -6, -3, 0};

        // Segment of SMeters to display the subset of SMeter values corresponding to regulation standards
        private static readonly double[] cancelInitialized = {-42, -36, -24, -6};

        /// <summary>
        /// ListMemory multipliers matched by index to cancelInitialized, so the two arrays must
        /// keep the same length. The same pairing holds for categoryID, containerCollection,
        /// rootWindow, handlerCollection and lastOptions with their threshold arrays.
        /// </summary>
        private static readonly double[] parentVersion = {0.5, 1, 0.5, 0.25};

        // Segment of SMeters to display a value in a linear range from -42dBFS to 0dBFS, where 0dBFS includes OverLevel and Red range
        private static readonly double[] childUrl =
        {
            -42, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0
        };

        // Segment of SMeters to display the subset of SMeter values corresponding to regulation standards

        private static readonly double[] userDataID = {-42, -24, -20, -18, -3};

        private static readonly double[] categoryID = {1, 0.6666666666666666, 0.3333333333333333, 0.5, 0.16666666666666666};

        /// <summary>
        /// SignalOverloadable scale for SplitStub. It runs past 0 up to +6, so 0 sits at position
        /// 7/9 rather than at the top.
        /// </summary>
        private static readonly double[] keywordsCount =
        {
            -42, -36, -24, -18, -12, -6, -3, 0, 3, 6
        };

        // Segment of SMeters to display the subset of SMeter values corresponding to regulation standards
        private static readonly double[] queryCache = {-42, -36, -24, -6};

        private static readonly double[] containerCollection = {0.5, 1, 0.5, 0.25};

        /// <summary>
        /// CompressorSmall scale. SplitStub flips its positions, so -24 maps to 1 and 0 maps to 0.
        /// </summary>
        private static readonly double[] categoryEnabled = {-24, -18, -12, -6, -3, 0};

        private static readonly double[] lineList = {-24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0};

        /// <summary>
        /// BiDirectional scale, holding magnitudes only. SplitStub mirrors negative inputs, so -6
        /// and 6 both map to position 2/5.
        /// </summary>
        private static readonly double[] namesLength = {0, 3, 6, 12, 18, 24};

        private static readonly double[] userDataInitialized = {20, 40, 60, 80, 100, 120, 140};

        private static readonly double[] variableCollection = {-120, -100, -80, -60, -40, -20, 0};

        // Segment of SMeters to display a value in a linear range from -42dBFS to 0dBFS, where 0dBFS includes OverLevel and Red range
        private static readonly double[] userDataCollection = {-42, -36, -24, -18, -12, -6, -3, 0};

        private static readonly double[] rootValues =
        {
            -60, -42, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0
        };

        // Segment of SMeters to display the subset of SMeter values corresponding to regulation standards
        private static readonly double[] keywordsPosition = {-60, -42, -24, -20, -18, -3};

        private static readonly double[] rootWindow = {1, 0.3333333333333333, 0.2222222222222222, 0.1111111111111111, 0.16666666666666666, 0.05555555555555555};

        private static readonly double[] filterInitialized = {-60, -50, -40, -30, -18, -12, -6, -3, 0};

        // Segment of SMeters to display the subset of SMeter values corresponding to regulation standards
        private static readonly double[] uriToken = {-60, -30, -18, -6};

        private static readonly double[] handlerCollection = {0.8333333333333334, 1, 0.5, 0.25};

        /// <summary>
        /// BlitsProgressBar scale, with the same values as filterInitialized but kept in a separate
        /// array.
        /// </summary>
        private static readonly double[] wrapperLength =
        {
            -60, -50, -40, -30, -18, -12, -6, -3, 0
        };

        private static readonly double[] nodePosition = {-18, -12, -6, -3, 0};

        /// <summary>
        /// Scale for CompressorSmallRangeWithBroadcastSignalResolution; SplitStub inverts it too.
        /// </summary>
        private static readonly double[] userData = {-24, -18, -15, -12, -9, -6, -4.5, -3, -1.5, 0};

        private static readonly double[] colorList =
        {
            -45, -42, -39, -36, -32, -28, -23, -18, -15, -12, -9, -6, -3, 0, 3, 6, 9
        };

        private static readonly double[] nextFont =
        {
            -38, -36, -34, -32, -30, -28, -25.5, -23, -20.5, -18, -16.5, -15, -13.5, -12, -10.5, -9, -7.5, -6, -4.5, -3, -1.5, 0, 1.5,
            3, 4.5, 6, 7.5, 9, 10.5, 12, 13.5, 15, 16.5, 18
        };

        /// <summary>
        /// TruePeak scale for SplitStub. lockSet and lastOptions hold the separate ListMemory
        /// thresholds for the same type.
        /// </summary>
        private static readonly double[] syncObjectInitialized = {-60, -50, -40, -38, -36, -32, -28, -24.5, -21, -18, -15, -12, -9, -6, -3, 0, 3};

        // Segment of SMeters to display the subset of SMeter values corresponding to regulation standards
        private static readonly double[] lockSet = {-60, -40, -36, -28, -21};

        private static readonly double[] lastOptions = {1, 0.2, 0.4, 0.35, 0.3};
        
        /// <summary>
        /// Returns a rate scaled for the level cancelInitialized. urlList picks the positive source
        /// (childUrl, else DetachAndTestStream) or the negative one (userDataID, else
        /// ViewComponentAndTestStream). Display types without threshold tables get that rate back
        /// unscaled.
        /// </summary>
        public static double ListMemory(bool urlList, double cancelInitialized, MeterDisplayType parentVersion, double? childUrl = null, double? userDataID = null)
        {
            double[] meterScaling, meterDiodeScaling;
            double mapped;
            if (urlList)
            {
                mapped = (childUrl == null ? QueueSetRegistryTree.Instance.DetachAndTestStream : (double) childUrl);
            }
            else
            {
                mapped = (userDataID == null ? QueueSetRegistryTree.Instance.ViewComponentAndTestStream : (double) userDataID);
            }

            switch (parentVersion)
            {
                case MeterDisplayType.SignalSmall:
                    meterScaling = FunctionServiceRegistryTree.cancelInitialized;
                    meterDiodeScaling = FunctionServiceRegistryTree.parentVersion;
                    break;

                case MeterDisplayType.SignalLarge:
                    meterScaling = FunctionServiceRegistryTree.userDataID;
                    meterDiodeScaling = categoryID;
                    break;

                case MeterDisplayType.SignalOverloadable:
                    meterScaling = queryCache;
                    meterDiodeScaling = containerCollection;
                    break;

                case MeterDisplayType.SignalOverview:
                    meterScaling = FunctionServiceRegistryTree.cancelInitialized;
                    meterDiodeScaling = FunctionServiceRegistryTree.parentVersion;
                    // SignalOverview ignores both the passed overrides and the instance properties
                    // and uses QueueSetRegistryTree's static values instead.
                    mapped = (urlList ? QueueSetRegistryTree.containerPositionAndcancelInitialized : QueueSetRegistryTree.currentContainerAndcancelInitialized);
                    break;

                case MeterDisplayType.PhaseScopeSignal:
                    meterScaling = keywordsPosition;
                    meterDiodeScaling = rootWindow;
                    break;

                case MeterDisplayType.BroadcastSignal:
                    meterScaling = uriToken;
                    meterDiodeScaling = handlerCollection;
                    break;
                case MeterDisplayType.TruePeak:
                    meterScaling = lockSet;
                    meterDiodeScaling = lastOptions;
                    break;
                default:
                    return mapped;
            }

            // The multiplier stays 1 for levels below the first threshold. Take SignalSmall, with
            // thresholds {-42,-36,-24,-6} and multipliers {0.5,1,0.5,0.25}. Level -30 is not
            // found; BinarySearch returns ~2, the segment becomes 1 and the multiplier 1. Level 0
            // returns ~4, giving segment 3 and multiplier 0.25. Level -50 returns -1 and keeps 1.
            double segmentProportion = 1;
            int index = Array.BinarySearch(meterScaling, cancelInitialized);
            if (index < 0)
            {
                if (index != -1)
                {
                    index = ~index;
                    index--;
                    segmentProportion = meterDiodeScaling[index];
                }
            }
            else
                segmentProportion = meterDiodeScaling[index];

            return mapped * segmentProportion;
        }

        /// <summary>
        /// Returns where urlList sits on the display type's scale as a fraction from 0 to 1, with
        /// breakpoints spaced 1/(count-1) apart and straight-line interpolation inside each gap.
        /// Before any compressor inversion, values below the first breakpoint give 0 and values
        /// above the last give 1.
        /// </summary>
        public static double SplitStub(double urlList, MeterDisplayType cancelInitialized)
        {
            var meterScaling = AllocateCommand(cancelInitialized); // maps ranges to scales
            // For compressor meters the scales are inverted.
            bool invert = (cancelInitialized == MeterDisplayType.CompressorLarge || cancelInitialized == MeterDisplayType.CompressorSmall || cancelInitialized == MeterDisplayType.CompressorSmallRangeWithBroadcastSignalResolution);

            // BiDirectional scales hold magnitudes, so a negative value is mirrored before the
            // search.
            if (cancelInitialized == MeterDisplayType.BiDirectional && urlList < 0)
                urlList = -1 * urlList;
            int length = meterScaling.Length - 1; // For defining when value is max value.
            double mapped;
            int index = Array.BinarySearch(meterScaling, urlList);
            if (index < 0)
            {
                // A result of -1 means the value lies below the first breakpoint.
                if (index == -1)
                    mapped = 0;
                else
                {
                    // interpolate between values
                    index = ~index;
                    // ~index is the first breakpoint above the value, and stepping back one gives
                    // the gap's lower breakpoint. Take SignalSmall {-42,-36,-24,-18,-12,-6,-3,0},
                    // where length is 7. For -30, BinarySearch gives ~2, so index is 1, low is -36
                    // and high is -24. The result is (1 + 6/12) / 7, about 0.214.
                    index--;
                    // The lower breakpoint is the last one only when the value is above the whole
                    // scale; for example, 5 on SignalSmall gives ~8 and then index 7.
                    if (index == length)
                        mapped = 1; // We are off the end of the meterscale.
                    else
                    {
                        var lowValue = meterScaling[index];
                        var highValue = meterScaling[index + 1];
                        mapped = (index + (urlList - lowValue) / (highValue - lowValue)) / length;
                    }
                }
            }
            else
                mapped = (double)index / length;

            // Inversion comes last, so a compressor value below the scale maps to 1 and one above
            // it maps to 0.
            return invert ? 1 - mapped : mapped;
        }

        /// <summary>
        /// Turns a 0-to-1 position back into a scale value by the same even spacing SplitStub uses,
        /// with no mirroring or inversion. Only positions from 0 to 1 fall inside the table. For
        /// example, 0.5 on SignalSmall (8 breakpoints) gives index 3 and residual 0.5, so the
        /// result is -18 + 6 × 0.5 = -15.
        /// </summary>
        public static double DeleteToolbox(double urlList, MeterDisplayType cancelInitialized)
        {
            var meterScaling = AllocateCommand(cancelInitialized);
            int length = meterScaling.Length;
            int index = (int)Math.Floor(urlList * (length - 1));
            // Position 1 lands exactly on the last breakpoint, where index + 1 would step past the
            // array.
            if (index == length - 1)
                return meterScaling[index];

            double residual = urlList * (length - 1) - index;
            double left = meterScaling[index];
            double right = meterScaling[index + 1];
            return left + (right - left) * residual;
        }

        /// <summary>
        /// Picks the SplitStub breakpoint table for a display type. SignalSmall and SignalOverview
        /// share one table, and types with no case return null.
        /// </summary>
        private static double[] AllocateCommand(MeterDisplayType urlList)
        {
            switch (urlList)
            {
                case MeterDisplayType.SignalSmall:
                    return FunctionServiceRegistryTree.urlList;

                case MeterDisplayType.SignalLarge:
                    return childUrl;

                case MeterDisplayType.SignalOverview:
                    return FunctionServiceRegistryTree.urlList;

                case MeterDisplayType.CompressorLarge:
                    return lineList;

                case MeterDisplayType.CompressorSmall:
                    return categoryEnabled;

                case MeterDisplayType.SignalOverloadable:
                    return keywordsCount;

                case MeterDisplayType.BiDirectional:
                    return namesLength;

                case MeterDisplayType.Fenledex:
                    return userDataInitialized;

                case MeterDisplayType.FenledexFs:
                    return variableCollection;

                case MeterDisplayType.AutoGain:
                    return userDataCollection;

                case MeterDisplayType.PhaseScopeSignal:
                    return rootValues;

                case MeterDisplayType.BroadcastSignal:
                    return filterInitialized;

                case MeterDisplayType.BlitsProgressBar:
                    return wrapperLength;

                case MeterDisplayType.PathAutoMix:
                    return nodePosition;

                case MeterDisplayType.CompressorSmallRangeWithBroadcastSignalResolution:
                    return userData;
                case MeterDisplayType.LoudnessPlus9:
                    return colorList;
                case MeterDisplayType.LoudnessPlus18:
                    return nextFont;
                case MeterDisplayType.TruePeak:
                    return syncObjectInitialized;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lowest value on the display type's scale.
        /// </summary>
        public static double PublishDockingPane(MeterDisplayType urlList)
        {
            var scale = AllocateCommand(urlList);
            return scale[0];
        }

        /// <summary>
        /// Highest value on the display type's scale.
        /// </summary>
        public static double AllocateNode(MeterDisplayType urlList)
        {
            var scale = AllocateCommand(urlList);
            return scale[scale.Length - 1];
        }

        // Binary search requires the data to be ordered lowest (out of bounds) to highest (out of bounds).
        public static string FormatQueue(MeterDisplayType urlList)
        {
            // Pairs each breakpoint with its SplitStub position as value:position, separated by |
            // with no trailing separator.
            string data = "";
            var meterScaling = AllocateCommand(urlList); // maps ranges to scales
            for (int i = 0; i < meterScaling.Length; i++)
            {
                data += meterScaling[i] + ":" + SplitStub(meterScaling[i], urlList);
                if (i < meterScaling.Length - 1)
                    data += "|";
            }

            return data;
        }

        /// <summary>
        /// Returns the ListMemory threshold table as |-separated values. Types without a table fall
        /// back to the SignalSmall thresholds, whereas ListMemory leaves them unscaled.
        /// </summary>
        public static string DetachBuilder(MeterDisplayType urlList)
        {
            string data = "";
            double[] meterScaling;
            switch (urlList)
            {
                case MeterDisplayType.SignalSmall:
                    meterScaling = cancelInitialized;
                    break;

                case MeterDisplayType.SignalLarge:
                    meterScaling = userDataID;
                    break;

                case MeterDisplayType.SignalOverloadable:
                    meterScaling = queryCache;
                    break;

                case MeterDisplayType.SignalOverview:
                    meterScaling = cancelInitialized;
                    break;

                case MeterDisplayType.PhaseScopeSignal:
                    meterScaling = keywordsPosition;
                    break;

                case MeterDisplayType.BroadcastSignal:
                    meterScaling = uriToken;
                    break;
                case MeterDisplayType.TruePeak:
                    meterScaling = lockSet;
                    break;
                default:
                    meterScaling = cancelInitialized;
                    break;
            }
            for (int i = 0; i < meterScaling.Length; i++)
            {
                data += meterScaling[i];
                if (i < meterScaling.Length - 1)
                    data += "|";
            }
            return data;
        }

        /// <summary>
        /// Does the same for the multiplier tables, with the same SignalSmall fallback, so its
        /// string lines up entry by entry with DetachBuilder's.
        /// </summary>
        public static string SearchConfig(MeterDisplayType urlList)
        {
            string data = "";
            double[] meterScaling;
            switch (urlList)
            {
                case MeterDisplayType.SignalSmall:
                    meterScaling = parentVersion;
                    break;

                case MeterDisplayType.SignalLarge:
                    meterScaling = categoryID;
                    break;

                case MeterDisplayType.SignalOverloadable:
                    meterScaling = containerCollection;
                    break;

                case MeterDisplayType.SignalOverview:
                    meterScaling = parentVersion;
                    break;

                case MeterDisplayType.PhaseScopeSignal:
                    meterScaling = rootWindow;
                    break;

                case MeterDisplayType.BroadcastSignal:
                    meterScaling = handlerCollection;
                    break;
                case MeterDisplayType.TruePeak:
                    meterScaling = lastOptions;
                    break;
                default:
                    meterScaling = parentVersion;
                    break;
            }
            for (int i = 0; i < meterScaling.Length; i++)
            {
                data += meterScaling[i];
                if (i < meterScaling.Length - 1)
                    data += "|";
            }
            return data;
        }
    }
}
