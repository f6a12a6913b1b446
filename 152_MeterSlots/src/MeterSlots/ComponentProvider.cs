/*
 * Converts between decibel values and 0..1 meter positions for each MeterDisplayType, and scales
 * attack and release times by scale region. ExtractToolbar picks an ascending tick table for a
 * meter type. IncreasePane maps decibels to a position, giving every gap between ticks the same
 * share of the scale. DisconnectBookmark does the reverse mapping. OrderTreeNode and
 * DisableBookmark return the end ticks. UncheckAddin takes a base time from its arguments or from
 * TeltanexContext and multiplies it by the factor of the region that the status value falls in.
 */
using System;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;


namespace PRIRORA.MeterSlotsLib
{
    public class ComponentProvider
    {

        // Real values in dB. (mapped later on to an audiotaper)
        // Standard EBU-type scale
        static readonly double[] eBUDecibelValues = { -42.0, -36.0, -24.0, -18.0, -12.0, -6.0, -3.0, 0.0 };
        /// <summary>
        /// Region starts that pair index by index with eBUdBperUnit, so both arrays must keep the
        /// same length and ascending order for the BinarySearch lookups.
        /// </summary>
        static readonly double[] eBUScaleStarts = { -42.0, -36.0, -24.0, -6.0 };
        static readonly double[] eBUdBperUnit = { 0.5, 1.0, 0.5, 0.25};
        // Standard K-14 scale.
        static readonly double[] K14DecibelValues = { -42.0, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0 };
        /// <summary>
        /// Five region starts paired with the five factors in K14dBperunit.
        /// </summary>
        static readonly double[] K14dBppScaleStarts = { -42, -24, -20, -18, -3 };
        static readonly double[] K14dBperunit = { 1.0, 1.0 / 1.5, 1.0 / 3.0, 0.5, 1.0 / 6.0 };
        // NTi LM1-Attack Time style scale.
        static readonly double[] NTiLM1DecibelValues = { -42.0, -36.0, -24.0, -18.0, -12.0, -6.0, -3.0, 0.0, 3.0, 6.0 };
        /// <summary>
        /// Paired index by index with NTiLM1dbperunit.
        /// </summary>
        static readonly double[] NTiLM1ScaleStarts = { -42, -36, -24, -6 };
        static readonly double[] NTiLM1dbperunit = { 0.5, 1.0, 0.5, 0.25 };
        // Dorrough Fine.
        static readonly double[] dorroughFineDecibelValues = { -24.0, -18.0, -12.0, -6.0, -3.0, 0.0 };
        // Dorrough Chunky
        static readonly double[] dorroughChunkyDecibelValues = { -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0 };
        // Signal Sounds & lights
        static readonly double[] sngIndicatorDecibels = { 0, 3, 6, 12, 18, 24 };
        // HQ -FENLEDEX-Meter
        static readonly double[] hiFidelityACSPL = { 20.0, 40.0, 60.0, 80.0, 100.0, 120.0, 140.0 };
        /// <summary>
        /// Kept ascending like every other table, because IncreasePane uses BinarySearch on it.
        /// </summary>
        static readonly double[] hiFidelityDCSPL = {-120, -100, -80, -60, -40, -20, 0};
        // Autogain
        static readonly double[] autoGainDecibels = { -42, -36, -24, -18, -12, -6, -3, 0 };

        // Overloadable
        static readonly double[] dorroughOverloadDecibels = { -60, -42, -36, -30, -24, -20, -18, -15, -12, -09, -6, -3, -2, -1, 0 };
        /// <summary>
        /// Six region starts that pair with the six fractions in dorroughOverlodafractions.
        /// </summary>
        static readonly double[] dorroughOverloadstarts = { -60, -42, -24, -20, -18, -3 };

        static readonly double[] dorroughOverlodafractions = { 1.0, 1.0 / 3.0, 1.0 / 4.5, 1.0 / 9.0, 1.0 / 6.0, 1.0 / 18.0 };
        

        /// <summary>
        /// Scales a base attack or release time by the factor of the table region containing
        /// status, and returns the base time unchanged when status lies below the first region
        /// start.
        /// </summary>
        public static double UncheckAddin(bool attack, double status, MeterDisplayType meterType, double? attackValue = null,
            double? releaseValue = null)
        {
            double minTimeMapped;

            if (attack)
            {
                // An explicit attackValue wins over the context's mapped attack rate, which is
                // 2000 by default.
                minTimeMapped = (attackValue != null ? (double)attackValue : TeltanexContext.Instance.JoinReference);
            }
            else
            {
                minTimeMapped = (releaseValue != null ? (double)releaseValue : TeltanexContext.Instance.CloseAspect);
            }

            switch (meterType)
            {
                case MeterDisplayType.SignalSmall:
                    {
                        var eBUTimeStartValues = eBUScaleStarts;
                        var eBUTimeMapFractions = eBUdBperUnit;

                        // BinarySearch returns the match index on an exact hit, and otherwise
                        // returns the bitwise complement of the insertion point.
                        var index = Array.BinarySearch(eBUTimeStartValues, status);

                        double factor = 1.0;
                        if (index < 0)
                        {
                            // Minus 1 means status lies below the first start, so the factor stays
                            // 1.0.
                            if (index != -1)
                            {
                                // Turns the insertion point into the region on the left. For
                                // example, status -10 has insertion point 3 between -24 and -6, so
                                // the index becomes 2 and the factor is 0.5. Status 0 gives index
                                // 3 and factor 0.25.
                                index = ~index;
                                index--;
                                factor = eBUTimeMapFractions[index];
                            }
                        }
                        else
                        {
                            factor = eBUTimeMapFractions[index];
                        }

                        return minTimeMapped * factor;
                    }

                case MeterDisplayType.SignalLarge:
                    {
                        var k14timeStartValues = K14dBppScaleStarts;
                        var k14timeMapFractions = K14dBperunit;

                        var index = Array.BinarySearch(k14timeStartValues, status);

                        double factor = 1.0;
                        if (index < 0)
                        {
                            if (index != -1)
                            {
                                // For example, status -19 falls between -20 and -18 with insertion
                                // point 3, so the index becomes 2 and the factor is 1/3.
                                index = ~index;
                                index--;
                                factor = k14timeMapFractions[index];
                            }
                        }
                        else
                        {
                            factor = k14timeMapFractions[index];
                        }

                        return minTimeMapped * factor;
                    }
                case MeterDisplayType.SignalOverloadable:
                    {
                        var nTiLM1TimeDecibels = NTiLM1ScaleStarts;
                        var nTiLM1dbPerUnit = NTiLM1dbperunit;

                        var index = Array.BinarySearch(nTiLM1TimeDecibels, status);

                        double factor = 1.0;
                        if (index < 0)
                        {
                            if (index != -1)
                            {
                                index = ~index;
                                index--;
                                factor = nTiLM1dbPerUnit[index];
                            }
                        }
                        else
                        {
                            factor = nTiLM1dbPerUnit[index];
                        }

                        return minTimeMapped * factor;
                    }
                case MeterDisplayType.SignalOverview:
                    {
                        var eBUTimeStartValues = eBUScaleStarts;
                        var eBUTimeMapFractions = eBUdBperUnit;

                        var index = Array.BinarySearch(eBUTimeStartValues, status);

                        double factor = 1.0;
                        if (index < 0)
                        {
                            if (index != -1)
                            {
                                index = ~index;
                                index--;
                                factor = eBUTimeMapFractions[index];
                            }
                        }
                        else
                        {
                            factor = eBUTimeMapFractions[index];
                        }
                        // This meter type ignores both the arguments and the instance settings,
                        // and uses the static times computed once from attack rate 10 (2000) and
                        // release rate 500 (-40).
                        minTimeMapped = attack
                            ? (TeltanexContext.colorLength)
                            : (TeltanexContext.firstFilter);
                        return minTimeMapped * factor;
                    }
                case MeterDisplayType.PhaseScopeSignal:
                    {
                        var dorroughTimeStartValues = dorroughOverloadstarts;
                        var dorroughTimeMapFractions = dorroughOverlodafractions;

                        var index = Array.BinarySearch(dorroughTimeStartValues, status);

                        double factor = 1.0;
                        if (index < 0)
                        {
                            if (index != -1)
                            {
                                // For example, status -30 lies between -42 and -24, so the index
                                // becomes 1 and the factor is 1/3.
                                index = ~index;
                                index--;
                                factor = dorroughTimeMapFractions[index];
                            }
                        }
                        else
                        {
                            factor = dorroughTimeMapFractions[index];
                        }

                        return minTimeMapped * factor;
                    }
            }
            // Meter types without a case here get the base time unscaled.
            return minTimeMapped;
        }

        /// <summary>
        /// Maps a decibel value to a 0..1 position on the meter's tick table, interpolating
        /// linearly inside the gap between two ticks.
        /// </summary>
        public static double IncreasePane(double decibelValue, MeterDisplayType meterType)
        {
            double mappedValue;
            int index;
            int maxIndex;
            double[] hwValues;
            // Compressor meters read from the top down, so their result is flipped at the end.
            bool inverted = (meterType == MeterDisplayType.CompressorSmall
                             || meterType ==
                             MeterDisplayType.CompressorLarge);

            // For example, -6 dB on a BiDirectional meter maps to the same position as 6 dB.
            if (meterType == MeterDisplayType.BiDirectional && decibelValue < 0.0)
            {
                // positions below 0 show signal directions opposite to the drawn VU needle
                // we need to mirror the decibel values before mapping them
                decibelValue = -1.0 * decibelValue;
            }

            hwValues = ExtractToolbar(meterType);

            maxIndex = hwValues.Length - 1;
            index = Array.BinarySearch(hwValues, decibelValue);

            if (index < 0)
            {
                // Values below the first tick clamp to position 0.
                if (index == -1)
                {
                    mappedValue = 0.0;
                }
                else
                {
                    //whatever the decibelValue, we must use a mapping relationship
                    index = ~index;
                    index--;


                    // Values above the last tick clamp to position 1.
                    if (index == maxIndex)
                    {
                        mappedValue = 1.0;
                    }
                    else
                    {
                        double valLow;
                        double valHigh;
                        double interpolation;

                        valLow = hwValues[index];
                        valHigh = hwValues[index + 1];

                        interpolation = (decibelValue - valLow) / (valHigh - valLow);

                        // For example, -15 dB on the EBU table falls between ticks 3 (-18) and 4
                        // (-12). The interpolation is 0.5, so the position is 3.5 / 7 = 0.5.
                        mappedValue = (((double) index) + interpolation) / ((double) maxIndex);
                    }
                }
            }
            else
            {
                // An exact tick maps to its index over the last index. For example, -24 dB on the
                // EBU table gives 2 / 7.
                mappedValue = ((double) index) / ((double) maxIndex);
            }

            if (inverted)
            {
                // For example, -12 dB on the fine compressor table is index 2 of 5, which is 0.4
                // and becomes 0.6.
                mappedValue = 1.0 - mappedValue;
            }

            return mappedValue;
        }

        /// <summary>
        /// Maps a 0..1 position back to decibels on the meter's tick table, which reverses the gap
        /// interpolation of IncreasePane.
        /// </summary>
        public static double DisconnectBookmark(double mappedValue, MeterDisplayType meterType)
        {
            double[] hwValues;
            int nElement;
            int index;
            double interpolation;
            double vLow, vHigh;

            hwValues = ExtractToolbar(meterType);

            nElement = hwValues.Length;
            // For example, position 0.5 on the EBU table gives 0.5 * 7 = 3.5, so the index is 3.
            // The remainder 0.5 yields -18 + 6 * 0.5 = -15 dB.
            index = (int) Math.Floor(mappedValue*(nElement - 1));

            // Position 1.0 lands exactly on the last tick, and there is no upper neighbour to
            // interpolate with.
            if (index == nElement - 1)
            {
                return hwValues[index];
            }
            // This remainder is a fraction of one segment and multiplies the gap between two
            // adjacent ticks.
            interpolation = mappedValue*((double) (nElement - 1)) - ((double) index);

            vLow = hwValues[index];
            vHigh = hwValues[index + 1];

            return vLow + ((vHigh - vLow)*(interpolation));
        }

        /// <summary>
        /// Picks the tick table for a meter type. SignalSmall and SignalOverview share the EBU
        /// table, and types without a case get null.
        /// </summary>
        static double[] ExtractToolbar(MeterDisplayType meterType)
        {
            switch (meterType)
            {
                case MeterDisplayType.SignalSmall:
                    return eBUDecibelValues;

                case MeterDisplayType.SignalLarge:
                    return K14DecibelValues;

                case MeterDisplayType.SignalOverview:
                    return eBUDecibelValues;

                case MeterDisplayType.CompressorLarge:
                    return dorroughChunkyDecibelValues;

                case MeterDisplayType.CompressorSmall:
                    return dorroughFineDecibelValues;

                case MeterDisplayType.SignalOverloadable:
                    return NTiLM1DecibelValues;

                case MeterDisplayType.BiDirectional:
                    return sngIndicatorDecibels;

                case MeterDisplayType.Fenledex:
                    return hiFidelityACSPL;

                case MeterDisplayType.FenledexFs:
                    return hiFidelityDCSPL;

                case MeterDisplayType.AutoGain:
                    return autoGainDecibels;

                case MeterDisplayType.PhaseScopeSignal:
                    return dorroughOverloadDecibels;
            }
            return null;
        }

        /// <summary>
        /// Lowest tick of the meter's table, for example -42 for SignalSmall.
        /// </summary>
        public static double OrderTreeNode(MeterDisplayType meterType)
        {
            var mappingToolBar = ExtractToolbar(meterType);
            return mappingToolBar[0];
        }

        /// <summary>
        /// Highest tick of the meter's table, for example 0 for SignalSmall.
        /// </summary>
        public static double DisableBookmark(MeterDisplayType meterType)
        {
            var mappingToolBar = ExtractToolbar(meterType);
            return mappingToolBar[(mappingToolBar.Length - 1)];
        }
    }
}
