/*
 * Tracks a meter slot's current value together with a held peak and an overload flag, timing each
 * hold with Stopwatch ticks. Assigning CleanProcess stores the value and then calls the virtual
 * IncreaseSolution hook, which the derived classes use to refresh their derived fields. Fields
 * flagged in ManuallyUpdatedFields are left untouched by the automatic updates.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.MeterSlotsLib
{
    internal class RegistrySerializerSymbolSite : BuilderAttributeSymbolSite
    {
        /// <summary>
        /// Stopwatch timestamps of the last peak capture and of the last value that reached 1.0;
        /// both start at 0.
        /// </summary>
        private long activeSession = 0, parentLock = 0;

        public RegistrySerializerSymbolSite()
        {
        }

        protected override void IncreaseSolution()
        {
            base.IncreaseSolution();

            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
            {
                ConnectPane();
            }
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload))
            {
                ProcessDrive();
            }
        }

        private void ConnectPane()
        {
            // The peak is replaced when it is exceeded or its hold has expired. Any comparison
            // with NaN is false, so a NaN peak is replaced only through the expiry check.
            if (CleanProcess > PeakHoldVal || Stopwatch.GetTimestamp() - activeSession > UnregisterXmlFile)
            {
                PeakHoldVal = CleanProcess;
                activeSession = Stopwatch.GetTimestamp();
            }
        }

        private void ProcessDrive()
        {
            // A value at or above 1.0 sets Overload and restarts the hold. Below that, Overload
            // clears only after the hold runs out: with a Frequency of 10,000,000 and a 3 second
            // setting, that is after 30,000,000 ticks.
            if (CleanProcess >= 1d)
            {
                Overload = true;
                parentLock = Stopwatch.GetTimestamp();
            }
            else if (Overload && Stopwatch.GetTimestamp() - parentLock > RegisterAssistant)
            {
                Overload = false;
            }
        }
    }

    /// <summary>
    /// Keeps only the peak hold. Overload is never set here, so it changes only through direct
    /// assignment or CloseProject.
    /// </summary>
    internal class FunctionQueueSymbolSite : BuilderAttributeSymbolSite
    {
        private long activeSession = 0;

        public FunctionQueueSymbolSite()
        {
        }

        protected override void IncreaseSolution()
        {
            base.IncreaseSolution();

            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
            {
                ConnectPane();
            }
        }

        private void ConnectPane()
        {
            if (CleanProcess > PeakHoldVal || Stopwatch.GetTimestamp() - activeSession > UnregisterXmlFile)
            {
                PeakHoldVal = CleanProcess;
                activeSession = Stopwatch.GetTimestamp();
            }
        }
    }

    internal class BuilderAttributeSymbolSite
    {
        private ManuallyUpdatedFields optionsCache;

        public ManuallyUpdatedFields ManuallyUpdatedFields
        {
            get => optionsCache;
            set => optionsCache = value;
        }

        /// <summary>
        /// NaN marks an empty slot; it is the start value of the value and peak fields and what
        /// CloseProject writes back.
        /// </summary>
        public const double managerCollection = double.NaN;
        private const double firstPath = double.NaN;
        private const bool rootCategory = false;
        private bool nameCount = rootCategory;
        private double valuesPosition = firstPath;
        private double timerDisposed = firstPath;

        protected static bool ReduceAction => Singleton<MeterSettings>.Instance.PeakHoldDuration == 11;

        /// <summary>
        /// Converts the hold setting from seconds to Stopwatch ticks. A setting of 11 is replaced
        /// by 2147483647 seconds.
        /// </summary>
        protected static double UnregisterXmlFile => Stopwatch.Frequency *
                                                      (ReduceAction
                                                           ? 2147483647d
                                                           : Singleton<MeterSettings>.Instance.PeakHoldDuration);

        protected static bool IncreaseDeployment => Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61;

        /// <summary>
        /// Same conversion for the overload hold, where a setting of 61 is replaced by 2147483647
        /// seconds.
        /// </summary>
        protected static double RegisterAssistant => Stopwatch.Frequency *
                                                      (IncreaseDeployment
                                                           ? 2147483647d
                                                           : Singleton<MeterSettings>.Instance.OverloadHoldDuration);

        public double CleanProcess
        {
            get => valuesPosition;
            internal set
            {
                // The hook below runs even when the SlotVal flag blocks the store, so the peak and
                // overload can still expire.
                if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.SlotVal))
                {
                    valuesPosition = value;
                }
                IncreaseSolution();
            }
        }

        public double PeakHoldVal
        {
            get => timerDisposed;
            internal set => timerDisposed = value;
        }

        public bool Overload
        {
            get => nameCount;
            internal set => nameCount = value;
        }

        protected virtual void IncreaseSolution()
        {
        }

        /// <summary>
        /// CleanProcess is cleared first because its setter runs the hook, which may rewrite
        /// PeakHoldVal and Overload; the next two lines then overwrite them.
        /// </summary>
        public void CloseProject()
        {
            CleanProcess = managerCollection;
            PeakHoldVal = managerCollection;
            Overload = false;
        }
    }
}
