/*
 * Shared constants for the meter code: update intervals in milliseconds, the bounds and defaults
 * for attack and release rates, and two attack/release deltas for overview meters. The deltas are
 * computed through MeterSettings.RateToDelta. MeterTableScale imports this class statically and
 * uses those deltas for SignalOverview meters.
 */
namespace PRIRORA.MeterSlotsLib
{
    public static class TempestMeterConstants
    {
        #region Definitions and parameters for all File-Push meter
        public const bool TimerMeters = true;
        public const double FpMeterUpdateMs = 40;
        public const double NeedleMeterUpdateMs = 8;
        public const double MdMeterUpdateMs = 10;
        public const double OverviewMeterUpdateMs = 40;
        public const double SsMeterUpdateMs = 40;
        public const double CsMeterUpdateMs = 10;
        public const double FftUpdateMs = 40;
        public const double PhaseScopeUpdateMs = 40;
        public const double TextMeterUpdateMs = 100;


        /// <summary>
        /// These are static readonly rather than const because they come from a method call, made
        /// when the class is first initialised. Their rates of 10 and 500 equal AttackRateInit and
        /// ReleaseRateInit.
        /// </summary>
        public static readonly double OverviewAttackDelta = MeterSettings.RateToDelta(10, true);
        public static readonly double OverviewReleaseDelta = MeterSettings.RateToDelta(500, false);

        #endregion  //  File-Push Meter definitions



        public const double LiveTabletMeterUpdateMs = 40;

        /// <summary>
        /// Attack rates span 0 or 1 up to 100, depending on which minimum a caller picks; release
        /// rates span 100 to 1000.
        /// </summary>
        public const double AttackRateMinInstant = 0;
        public const double AttackRateMinDefault = 1;
        public const double AttackRateMax = 100.0;

        public const double AttackRateInit = 10.0;

        public const double ReleaseRateMin = 100.0;
        public const double ReleaseRateMax = 1000.0;
        public const double ReleaseRateInit = 500.0;
    }
}
