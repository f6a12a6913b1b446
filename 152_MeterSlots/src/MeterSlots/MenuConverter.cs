/*
 * Each display type is tied through GetPoints to one breakpoint table whose entries sit at equal
 * steps along the dial. ToggleDevice and QuoteDeployment therefore interpolate linearly between
 * neighbours, and for in-range levels of types without mirroring or inversion each undoes the
 * other. ShowDatabase takes an attack or release coefficient, by default from the
 * RegistryConverter singleton, and multiplies it by a factor looked up in a scale-point table
 * paired with a scale table of equal length. Every lookup uses Array.BinarySearch, so all tables
 * must stay sorted ascending.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// Converts between decibel or FENLEDEX values and 0..1 dial fractions using per-type breakpoint
    /// tables, and scales ballistic rates by level.
    /// </summary>
    public class MenuConverter
    {
        #region functions
        /// <summary>
        /// Shared by SignalSmall and SignalOverview. It has eight entries, so each step is 1/7 of
        /// the dial.
        /// </summary>
        private static readonly double[] signalPoints =
            {
                -42.0d,
                -36.0d,
                -24.0d,
                -18.0d,
                -12.0d,
                -6.0d,
                -3.0d,
                0.0d
            };

        /// <summary>
        /// Levels where the SignalSmall rate factor changes. Each factor in signalSmallScales
        /// applies from its level up to the next one, e.g. levels from -36 up to just below -24 use
        /// 1.0.
        /// </summary>
        private static readonly double[] signalSmallScalePoints =
            {
                -42.0d,
                -36.0d,
                -24.0d,
                -6.0d
            };

        private static readonly double[] signalSmallScales =
            {
                0.5d,
                1.0d,
                0.5d,
                0.25d
            };

        /// <summary>
        /// With equal dial travel per step, the 1 dB steps near 0 spread the top of the scale wider
        /// than the 6 dB steps at the bottom.
        /// </summary>
        private static readonly double[] signalLargePoints =
            {
                -42d,
                -36d,
                -30d,
                -24d,
                -20d,
                -18d,
                -15d,
                -12d,
                -9d,
                -6d,
                -3d,
                -2d,
                -1d,
                0d,
            };

        private static readonly double[] signalLargeScalePoints =
            {
                -42d,
                -24d,
                -20d,
                -18d,
                -3d,
            };

        /// <summary>
        /// For example, levels from -20 up to just below -18 use 0.3333.
        /// </summary>
        private static readonly double[] signalLargeScales =
            {
                1d,
                0.6666666666666666d,
                0.3333333333333333d,
                0.5d,
                0.16666666666666666d,
            };

        /// <summary>
        /// Extends the scale to +6 so levels above 0 still get dial travel. With ten entries, each
        /// step is 1/9.
        /// </summary>
        private static readonly double[] overloadablePoints =
            {
                -42.0d,
                -36.0d,
                -24.0d,
                -18.0d,
                -12.0d,
                -6.0d,
                -3.0d,
                0.0d,
                3.0d,
                6.0d
            };

        private static readonly double[] overloadableScalePoints =
            {
                -42.0d,
                -36.0d,
                -24.0d,
                -6.0d
            };

        private static readonly double[] overloadableScales =
            {
                0.5d,
                1.0d,
                0.5d,
                0.25d
            };

        /// <summary>
        /// ToggleDevice reads compressor tables inverted, so -24 sits at the full end of the dial
        /// and 0 at the start.
        /// </summary>
        private static readonly double[] compressorSmallPoints =
            {
                -24.0d,
                -18.0d,
                -12.0d,
                -6.0d,
                -3.0d,
                0.0d
            };

        private static readonly double[] compressorLargePoints =
            {
                -24d,
                -20d,
                -18d,
                -15d,
                -12d,
                -9d,
                -6d,
                -3d,
                -2d,
                -1d,
                0d,
            };

        /// <summary>
        /// Holds magnitudes only, because ToggleDevice folds negative BiDirectional levels onto it.
        /// </summary>
        private static readonly double[] biDirectionalPoints =
            {
                0.0d,
                3.0d,
                6.0d,
                12.0d,
                18.0d,
                24.0d,
            };

        private static readonly double[] fenledexPoints =
            {
                20.0d,
                40.0d,
                60.0d,
                80.0d,
                100.0d,
                120.0d,
                140.0d,
            };

        private static readonly double[] fenledexFsPoints =
            {
                -120.0d,
                -100.0d,
                -80.0d,
                -60.0d,
                -40.0d,
                -20.0d,
                0.0d,
            };

        private static readonly double[] autoGainPoints =
            {
                -42.0d,
                -36.0d,
                -24.0d,
                -18.0d,
                -12.0d,
                -6.0d,
                -3.0d,
                0.0d
            };

        /// <summary>
        /// Reaches down to -60, giving fifteen entries and steps of 1/14.
        /// </summary>
        private static readonly double[] phaseScopePoints =
            {
                -60d,
                -42d,
                -36d,
                -30d,
                -24d,
                -20d,
                -18d,
                -15d,
                -12d,
                -9d,
                -6d,
                -3d,
                -2d,
                -1d,
                0.0d
            };

        private static readonly double[] phaseScopeScalePoints =
            {
                -60d,
                -42d,
                -24d,
                -20d,
                -18d,
                -3d
            };

        /// <summary>
        /// For example, a level of -10 lies between -18 and -3 and uses 0.1667.
        /// </summary>
        private static readonly double[] phaseScopeScales =
            {
                1d,
                0.3333333333333333d,
                0.2222222222222222d,
                0.1111111111111111d,
                0.16666666666666666d,
                0.05555555555555555d,
            };
        #endregion

        #region routines

        /// <summary>
        /// An explicit attackRate or releaseRate wins. Otherwise the singleton's attack coefficient
        /// (positive) or release coefficient (negative) is used, then scaled by level for the types
        /// handled in the switch.
        /// </summary>
        public static double ShowDatabase(bool attack, double value, MeterDisplayType displayType,
                                          double? attackRate = null, double? releaseRate = null)
        {
            double[] functionPoints;
            double[] controlPoints;
            double rate;
            if (attack)
            {
                // ReSharper disable PossibleInvalidOperationException
                rate = attackRate != null
                                   ? (double) attackRate
                                   : Singleton
                                         <RegistryConverter>.
                                         Instance.RemoveReference
                                     // ReSharper restore PossibleInvalidOperationException
                    ;
            }
            else
            {
                // ReSharper disable PossibleInvalidOperationException
                rate = releaseRate != null
                    ? (double) releaseRate
                    : Singleton<RegistryConverter>.
                          Instance.NavigateSymbol;
                // ReSharper restore PossibleInvalidOperationException
            }
            // Only these five types are level-scaled. Every other type returns the coefficient
            // unchanged.
            switch (displayType)
            {
                case MeterDisplayType.SignalSmall:
                    functionPoints = signalSmallScalePoints;
                    controlPoints = signalSmallScales;
                    break;
                case MeterDisplayType.SignalLarge:
                    functionPoints = signalLargeScalePoints;
                    controlPoints = signalLargeScales;
                    break;
                case MeterDisplayType.SignalOverloadable:
                    functionPoints = overloadableScalePoints;
                    controlPoints = overloadableScales;
                    break;
                case MeterDisplayType.SignalOverview:
                    functionPoints = signalSmallScalePoints;
                    controlPoints = signalSmallScales;
                    // SignalOverview ignores both the arguments and the live settings and uses the
                    // fixed coefficients 2000 for attack and -40 for release.
                    rate = (attack
                                        ? RegistryConverter.childNames
                                        : RegistryConverter.syncObjectLength);
                    break;
                case MeterDisplayType.PhaseScopeSignal:
                    functionPoints = phaseScopeScalePoints;
                    controlPoints = phaseScopeScales;
                    break;
                default:
                    return rate;
            }
            Double scale = 1;
            // Returns the index on an exact hit, otherwise the complement of the first larger
            // entry. NaN compares below every entry and so lands in the -1 case.
            int index = Array.BinarySearch(functionPoints, value);
            if (index < 0)
            {
                // -1 means the level is below the first scale point, so the scale stays 1.
                // Otherwise the entry just below applies, and levels above the last point use the
                // last factor.
                if (index != -1)
                {
                    index = ~index;
                    index--;
                    scale = controlPoints[index];
                }
            }
            else
            {
                scale = controlPoints[index];
            }
            // Example: SignalLarge attack at -19 with the default coefficient 2000 gets insertion
            // point 3, steps back to index 2, and returns 2000 × 0.3333 ≈ 666.7.
            return (rate*scale);
        }
        
        /// <summary>
        /// Levels below the table give 0 and levels above it give 1. In between, the result is the
        /// breakpoint index plus the fraction of the way to the next breakpoint, divided by the
        /// number of steps.
        /// </summary>
        public static double ToggleDevice(double value, MeterDisplayType displayType)
        {
            double[] points = GetPoints(displayType);
            // Compressor meters run backwards, so their result is mirrored as 1 - position at the
            // end.
            bool inverted = displayType == MeterDisplayType.CompressorLarge
                                     || displayType == MeterDisplayType.CompressorSmall;
            if ((displayType == MeterDisplayType.BiDirectional) && (value < 0))
            {
                // Only the magnitude is shown, so -6 and 6 both land at 2/5 of the dial.
                value = (-1)*value;
            }
            int lastIndex = (points.Length - 1);
            int index = Array.BinarySearch(points, value);
            double position;
            if (index < 0)
            {
                if (index == -1)
                {
                    position = 0.0d;
                }
                else
                {
                    index = (~(index));
                    index--;
                    // Past the last breakpoint the insertion point is the array length, so
                    // stepping back lands on lastIndex and the result is pinned to 1.
                    if (index == lastIndex)
                    {
                        position = 1;
                    }
                    else
                    {
                        double lower = points[index];
                        double upper = points[index + 1];
                        // Example with signalPoints: -15 lies between -18 (index 3) and -12, so
                        // the result is (3 + 0.5) / 7 = 0.5.
                        position = (index + ((value - lower)/(upper - lower)))/(lastIndex);
                    }
                }
            }
            else
            {
                // Exact hits skip interpolation, e.g. -24 at index 2 gives 2/7.
                position = (index/(double) lastIndex);
            }
            if (!inverted) return position;
            return (1 - position);
        }
        
        /// <summary>
        /// Position must stay within 0..1, because any other value indexes outside the table. No
        /// compressor inversion or BiDirectional mirroring is applied here.
        /// </summary>
        public static double QuoteDeployment(double position, MeterDisplayType displayType)
        {
            double[] points = GetPoints(displayType);
            int count = points.Length;
            int index = (int) Math.Floor(position*(count - 1));
            // Position 1 floors to the last index, which has no upper neighbour to interpolate
            // towards.
            if (index == count - 1)
            {
                return points[index];
            }
            // With eight signal points, position 0.5 gives 3.5: index 3 (-18) and fraction 0.5, so
            // -18 + 6 × 0.5 = -15.
            double fraction = (position*(count - 1) - index);
            double lower = points[index];
            double upper = points[index + 1];
            return lower + ((upper - lower)*fraction);
        }

        /// <summary>
        /// Unlisted types return null, and each caller here dereferences the result at once and
        /// throws.
        /// </summary>
        private static double[] GetPoints(MeterDisplayType displayType)
        {
            switch (displayType)
            {
                case MeterDisplayType.SignalSmall:
                    return signalPoints;
                case MeterDisplayType.SignalLarge:
                    return signalLargePoints;
                case MeterDisplayType.SignalOverview:
                    return signalPoints;
                case MeterDisplayType.CompressorLarge:
                    return compressorLargePoints;
                case MeterDisplayType.CompressorSmall:
                    return compressorSmallPoints;
                case MeterDisplayType.SignalOverloadable:
                    return overloadablePoints;
                case MeterDisplayType.BiDirectional:
                    return biDirectionalPoints;
                case MeterDisplayType.Fenledex:
                    return fenledexPoints;
                case MeterDisplayType.FenledexFs:
                    return fenledexFsPoints;
                case MeterDisplayType.AutoGain:
                    return autoGainPoints;
                case MeterDisplayType.PhaseScopeSignal:
                    return phaseScopePoints;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lowest breakpoint, e.g. -42 for SignalSmall. EmulatorTable.UseMe compares it with
        /// TravelMin.
        /// </summary>
        public static double SaveDialog(MeterDisplayType displayType)
        {
            double[] points = GetPoints(displayType);
            return points[0];
        }

        /// <summary>
        /// Highest breakpoint, e.g. 6 for SignalOverloadable. UseMe compares it with TravelMax.
        /// </summary>
        public static double GenerateSelection(MeterDisplayType displayType)
        {
            double[] points = GetPoints(displayType);
            return points[(points.Length - 1)];
        }

        #endregion
    }
}
