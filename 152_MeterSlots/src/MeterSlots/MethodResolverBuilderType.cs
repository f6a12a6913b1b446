/*
 * Holds a meter level with a held peak and an overload flag. Setting the level through
 * EnableAspect calls the virtual OnLevelChanged hook, so subclasses can update the peak and
 * overload state. Hold durations are read from the shared MeterSettings singleton as seconds and
 * converted to Stopwatch ticks.
 */
namespace PRIRORA.MeterSlotsLib
{
    using System.Diagnostics;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.UtilsLib;

    internal class MethodResolverBuilderType
    {
        public const double parentName = double.NaN;
        private double peakHoldValue;
        private bool overload;
        private double level = double.NaN;

        public MethodResolverBuilderType() { }

        /// <summary>
        /// A peak duration of exactly 11 counts as infinite, and PeakHoldTicks then uses
        /// int.MaxValue seconds; for example, with Frequency 10,000,000 and a duration of 2, the
        /// hold lasts 20,000,000 ticks.
        /// </summary>
        protected static bool IsPeakHoldInfinite => Singleton<MeterSettings>.Instance.PeakHoldDuration == 11d;
        protected static double PeakHoldTicks => Stopwatch.Frequency * (IsPeakHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.PeakHoldDuration);

        /// <summary>
        /// The overload hold follows the same rule, with 61 as the infinite marker.
        /// </summary>
        protected static bool IsOverloadHoldInfinite => Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61d;
        protected static double OverloadHoldTicks => Stopwatch.Frequency * (IsOverloadHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration);

        public double EnableAspect
        {
            get => this.level;

            internal set
            {
                this.level = value;
                this.OnLevelChanged();
            }
        }

        public double PeakHoldVal
        {
            get => this.peakHoldValue;

            internal set => this.peakHoldValue = value;
        }

        public bool Overload
        {
            get => this.overload;

            internal set => this.overload = value;
        }

        protected virtual void OnLevelChanged()
        {
        }

        public void DeleteClient()
        {
            // Setting NaN still runs OnLevelChanged, so subclasses receive a NaN level.
            this.EnableAspect = parentName;
        }
    }
}
