/*
 * Defines fader gain laws as piecewise laws whose value tables are fixed per class, built once in
 * a static constructor and shared by every instance. A law applies only when the prepare arguments
 * ask for display as gain and their TravelMin and TravelMax equal the first and last table values
 * exactly. The static UseMe checks this before construction, and the instance check in UseThisLaw
 * repeats it when a cached law is offered again. BuildLawIfCompatible runs the check first, so the
 * base constructor's ArgumentException for incompatible arguments is not reached through it.
 */
using JetBrains.Annotations;

using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.Laws
{
    public abstract class FaderGainPiecewiseLaw : PiecewiseLaw
    {
        protected FaderGainPiecewiseLaw([NotNull] FaderLawConfigData configData, [NotNull] RealPrepareEventArgs prepareEventArgs, double maxControlPosition, double minControlPosition)
            : base(configData, prepareEventArgs, maxControlPosition, minControlPosition) { }

        protected override bool UseThisLaw(PrepareEventArgs prepareEventArgs)
            => prepareEventArgs.DisplayAs == DisplayAs.DisplayAsGain && base.UseThisLaw(prepareEventArgs);

        /// <summary>
        /// Defaults firstSectionConstantValue to true. Index 1 is then the first interpolated
        /// point, anything below it takes the first table value, and the base requires at least
        /// four points.
        /// </summary>
        protected class FaderLawConfigData : PiecewiseLawConfigData
        {
            public FaderLawConfigData([NotNull] double[] gainValues, [NotNull] double[] refPoints, bool firstSectionConstantValue = true)
                : base(gainValues, refPoints, firstSectionConstantValue) { }
        }
    }

    public class TempestFaderGainLaw : FaderGainPiecewiseLaw
    {
        private static readonly FaderLawConfigData lawConfig;

        static TempestFaderGainLaw()
        {
            // Gain values and ref points pair by index and must both ascend, because the base runs
            // Array.BinarySearch over the function values and over control points derived from the
            // ref points. For example, TravelMin must be exactly -10000.0 and TravelMax exactly
            // 10.0 for this law to be chosen.
            var gainValues = new[] { -10000.0, -85.0, -50.0, -40.0, -30.0, -20.0, -10.0, -5.0, 0.0, 5.0, 10.0 };
            var refPoints = new[] { 0.0, 20.0, 414, 838.0, 1303.0, 1816.0, 2368.0, 2802.0, 3241.0, 3674.0, 4095.0 };
            lawConfig = new FaderLawConfigData(gainValues, refPoints);
        }

        public TempestFaderGainLaw([NotNull] RealPrepareEventArgs prepareEventArgs, double maxControlPosition, double minControlPosition)
            : base(lawConfig, prepareEventArgs, maxControlPosition, minControlPosition) { }

        public static bool UseMe([NotNull] PrepareEventArgs prepareEventArgs)
            => prepareEventArgs.DisplayAs == DisplayAs.DisplayAsGain && UseMe(lawConfig, prepareEventArgs);

        [CanBeNull]
        public static ILaw BuildLawIfCompatible([NotNull] RealPrepareEventArgs realPrepareEventArgs, double maxControlPosition, double minControlPosition)
        {
            ILaw law = null;
            if (UseMe(realPrepareEventArgs))
            {
                law = new TempestFaderGainLaw(realPrepareEventArgs, maxControlPosition, minControlPosition);
            }

            return law;
        }
    }

    public class Uf8FaderGainLaw : FaderGainPiecewiseLaw
    {
        private static readonly FaderLawConfigData lawConfig;

        static Uf8FaderGainLaw()
        {
            // Same shape as the other table, with eleven pairs and a constant first section, so
            // requests need TravelMin -10000.0 and TravelMax 12.0 exactly.
            var gainValues = new[] { -10000.0, -85.0, -60.0, -40.0, -30.0, -20.0, -10.0, -5.0, 0.0, 6.0, 12.0 };
            var refPoints = new[] { 0.0, 1234.0, 3849.0, 7334.0, 11060.0, 14863.0, 19605.0, 23060.0, 26458.0, 29885.0, 32767.0 };
            lawConfig = new FaderLawConfigData(gainValues, refPoints);
        }

        public Uf8FaderGainLaw([NotNull] RealPrepareEventArgs prepareEventArgs, double maxControlPosition, double minControlPosition)
            : base(lawConfig, prepareEventArgs, maxControlPosition, minControlPosition) { }

        public static bool UseMe([NotNull] PrepareEventArgs prepareEventArgs)
            => prepareEventArgs.DisplayAs == DisplayAs.DisplayAsGain && UseMe(lawConfig, prepareEventArgs);

        [CanBeNull]
        public static ILaw BuildLawIfCompatible([NotNull] RealPrepareEventArgs realPrepareEventArgs, double maxControlPosition, double minControlPosition)
        {
            ILaw law = null;
            if (UseMe(realPrepareEventArgs))
            {
                law = new Uf8FaderGainLaw(realPrepareEventArgs, maxControlPosition, minControlPosition);
            }

            return law;
        }
    }
}
