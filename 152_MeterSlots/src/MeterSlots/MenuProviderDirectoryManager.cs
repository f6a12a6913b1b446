/*
 * Holds a meter's current level, peak-hold value and overload flag, with hold durations read from
 * the MeterSettings singleton on each access and converted to Stopwatch ticks. Setting ViewPlugin
 * stores the level, unless SlotVal is flagged as manual, and then always calls the DeployMenu
 * hook, which derived classes override to update peak and overload. UpdateStore resets all three
 * values.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
#pragma warning disable CA1812
    internal class MenuProviderDirectoryManager
    {
        /// <summary>
        /// Flags of fields set from outside; flagged fields are skipped by the automatic updates.
        /// </summary>
        private ManuallyUpdatedFields rootLog;

        public const double namesMap = double.NaN;

        private const double timerLength = double.NaN;
        private const bool rootVersion = false;
        private double lastTimer = double.NaN;

        private double parentUri = double.NaN;

        private bool valuesList;

        public MenuProviderDirectoryManager()
        {
        }

        public ManuallyUpdatedFields ManuallyUpdatedFields
        {
            get => rootLog;
            set => rootLog = value;
        }

        protected static bool UncheckQueue =>
            Singleton<MeterSettings>.Instance.PeakHoldDuration == 11d;

        /// <summary>
        /// Seconds times ticks per second, e.g. 2 s at 10,000,000 ticks/s gives 20,000,000 ticks; a
        /// setting of 11 uses int.MaxValue seconds instead.
        /// </summary>
        protected static double QuoteProject => Stopwatch.Frequency * (UncheckQueue
            ? int.MaxValue
            : Singleton<MeterSettings>.Instance.PeakHoldDuration);

        protected static bool SearchProject =>
            Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61d;

        protected static double CleanNetwork => Stopwatch.Frequency * (SearchProject
            ? int.MaxValue
            : Singleton<MeterSettings>.Instance.OverloadHoldDuration);

        public double ViewPlugin
        {
            get => lastTimer;
            internal set
            {
                // The hook still runs when the level is manual, so peak and overload follow the
                // externally set level.
                if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.SlotVal))
                {
                    lastTimer = value;
                }

                DeployMenu();
            }
        }


        public double PeakHoldVal
        {
            get => parentUri;
            internal set => parentUri = value;
        }

        public bool Overload
        {
            get => valuesList;
            internal set => valuesList = value;
        }

        protected virtual void DeployMenu()
        {
        }


        public void UpdateStore()
        {
            // This runs DeployMenu first; peak and overload are cleared afterwards so the hook's
            // update does not survive the reset.
            ViewPlugin = double.NaN;
            PeakHoldVal = double.NaN;
            Overload = false;
#pragma warning restore CA1812
        }
    }
}
