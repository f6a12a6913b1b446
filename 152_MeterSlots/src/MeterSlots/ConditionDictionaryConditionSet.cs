/*
 * Holds one meter's current value, its held peak and an overload flag, along with a
 * ManuallyUpdatedFields mask of which of them are set by hand. Writing AddXmlFile stores the value
 * unless SlotVal is flagged, then always calls the GenerateProject hook, where subclasses update
 * the peak and overload state. Hold times are read fresh from the shared MeterSettings singleton
 * on each access.
 */
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    class ConditionDictionaryConditionSet
    {
        private ManuallyUpdatedFields documentCanvas;
        /// <summary>
        /// Starts as NaN, so before the first write the value compares false against any peak.
        /// </summary>
        private double supportsIndexedProperties = double.NaN;
        public const double nextMessage = double.NaN;
        private double optionNoValue;
        private bool queryExtensionMap;
        public ConditionDictionaryConditionSet() { }

        public ManuallyUpdatedFields ManuallyUpdatedFields
        {
            get { return documentCanvas; }
            set { documentCanvas = value; }
        }

        protected static bool SearchProject { get { return Singleton<MeterSettings>.Instance.PeakHoldDuration == 11; } }
        /// <summary>
        /// Peak hold time in Stopwatch ticks: a PeakHoldDuration of 2 gives 2 × Frequency, while
        /// the value 11 switches to int.MaxValue seconds, so the hold does not run out in practice.
        /// </summary>
        protected static double OrderActivity
        {
            get
            {
                return Stopwatch.Frequency * (SearchProject ? int.MaxValue : Singleton<MeterSettings>.Instance.PeakHoldDuration);
            }
        }

        protected static bool ClosePage { get { return Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61; } }
        /// <summary>
        /// Same conversion for OverloadHoldDuration, where the value 61 selects int.MaxValue
        /// seconds.
        /// </summary>
        protected static double ViewDialog
        {
            get
            {
                return Stopwatch.Frequency * (ClosePage ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration);
            }
        }

        public double AddXmlFile
        {
            get { return supportsIndexedProperties; }
            internal set
            {
                if (!ManuallyUpdatedFields.HasFlag(PRIRORA.MeterSlotsLib.ManuallyUpdatedFields.SlotVal))
                {
                    supportsIndexedProperties = value;
                }
                // Runs even when SlotVal blocks the store, so the hold timers are still checked.
                GenerateProject();
            }
        }

        public double PeakHoldVal
        {
            get { return optionNoValue; }
            internal set { optionNoValue = value; }
        }

        public bool Overload
        {
            get { return queryExtensionMap; }
            internal set { queryExtensionMap = value; }
        }

        protected virtual void GenerateProject()
        {
        }

        public void IncreaseConnection()
        {
            // Going through the setter means the hook runs for the reset too.
            AddXmlFile = double.NaN;
        }
    }
}
