/*
 * Holds one meter slot's current value, peak-hold value and overload flag. Setting FreeMenu stores
 * the value unless SlotVal is flagged as manually updated, then calls the virtual
 * DeployDockingPane hook, which subclasses override to update the peak and the overload flag. The
 * static properties turn the settings durations into Stopwatch tick windows for those subclasses.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;


namespace PRIRORA.MeterSlotsLib
{
    internal class ActivatorInfoActivityService
    {
        public ManuallyUpdatedFields ManuallyUpdatedFields { get; set; }

        private double displayColumn = double.NaN;

        public const double versionAvailable = double.NaN;

        private double dataInitialized;

        private bool currentFilter;

        protected static bool EnableTeltanex => Singleton<MeterSettings>.Instance.PeakHoldDuration == 11d;

        /// <summary>
        /// Stopwatch.Frequency is ticks per second, so the duration is read as seconds. A setting
        /// of exactly 11 uses int.MaxValue seconds instead, so the window practically never runs
        /// out. CloneWindow works the same way, with 61.
        /// </summary>
        protected static double FormatXmlFile => Stopwatch.Frequency *
                                                 (EnableTeltanex
                                                     ? int.MaxValue
                                                     : Singleton<MeterSettings>.Instance.PeakHoldDuration);

        protected static bool BuildBitmap => Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61d;

        protected static double CloneWindow => Stopwatch.Frequency *
                                                (BuildBitmap
                                                    ? int.MaxValue
                                                    : Singleton<MeterSettings>.Instance.OverloadHoldDuration);

        public double FreeMenu
        {
            get => displayColumn;
            internal set
            {
                // The hook runs even when SlotVal is manual and the stored value stays unchanged,
                // so the peak and overload timing still advance on every assignment.
                if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.SlotVal)) displayColumn = value;
                DeployDockingPane();
            }
        }

        public double PeakHoldVal
        {
            get => dataInitialized;
            internal set => dataInitialized = value;
        }

        public bool Overload
        {
            get => currentFilter;
            internal set => currentFilter = value;
        }

        protected virtual void DeployDockingPane()
        {
        }

        public void PublishDialog()
        {
            FreeMenu = double.NaN;
        }
    }
}
