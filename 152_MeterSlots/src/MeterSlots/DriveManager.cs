/*
 * Tracks one meter's current level, a held peak and a latched overload flag. Each write to
 * SortPlugin stores the level and then refreshes the peak and the overload state. Hold times come
 * from the RegistryConverter singleton, and elapsed time is measured in Stopwatch ticks. A hold
 * only expires when a later level is written, not on a timer.
 */
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public class DriveManager
    {
        private double value;
        private double peak;
        private bool overloaded;
        private long peakTimestamp;
        private long overloadTimestamp;

        public DriveManager()
        {
            value = 0;
            peak = 0;
            overloaded = false;
            peakTimestamp = 0;
            overloadTimestamp = 0;
        }

        public double SortPlugin
        {
            get { return value; }
            set
            {
                this.value = value;
                // Both updates read the value just stored, so it has to be assigned before they
                // run.
                UpdatePeak();
                UpdateOverload();
            }
        }

        public double UncheckAction
        {
            get { return peak; }
        }

        public bool ExitXmlFile
        {
            get { return overloaded; }
        }

        private void UpdatePeak()
        {
            // A hold setting of exactly 11 widens the window to Int32.MaxValue seconds, so the
            // peak then effectively only moves up. ShowRegistry clamps anything above 10 to 11.
            bool decayActive = Singleton<RegistryConverter>.Instance.ShowRegistry ==
                               RegistryConverter.optionsInitialized;
            // The peak is replaced when the level exceeds it, or when more than ShowRegistry
            // seconds' worth of ticks have passed since it was set. A NaN level never compares
            // greater, so it only reaches the peak on timeout.
            if ((value > peak) ||
                (Stopwatch.GetTimestamp() - peakTimestamp) >
                (Stopwatch.Frequency *
                 (decayActive
                      ? Int32.MaxValue
                      : Singleton<RegistryConverter>.Instance.ShowRegistry)))
            {
                peak = value;
                peakTimestamp = Stopwatch.GetTimestamp();
            }
        }

        private void UpdateOverload()
        {
            // Any level of 1 or more latches the flag and restarts its hold timer on every such
            // write.
            if (value >= 1)
            {
                overloaded = true;
                overloadTimestamp = Stopwatch.GetTimestamp();
                return;
            }
            if (overloaded)
            {
                // An overload hold of exactly 61 keeps the flag set for Int32.MaxValue seconds.
                // DetachActivator clamps anything above 60 to 61.
                bool peakHoldActive = Singleton<RegistryConverter>.Instance.DetachActivator ==
                                      RegistryConverter.messagePosition;
                if ((Stopwatch.GetTimestamp() - overloadTimestamp) >
                    (Stopwatch.Frequency *
                     (peakHoldActive
                          ? Int32.MaxValue
                          : Singleton<RegistryConverter>.Instance.DetachActivator)))
                {
                    overloaded = false;
                }
            }
        }
    }
}
