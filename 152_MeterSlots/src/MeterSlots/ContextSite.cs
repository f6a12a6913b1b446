/*
 * Tracks one meter slot, holding its latest signal, a held peak and an overload flag. Each write
 * to RebuildStore stores the signal and then updates the peak and the overload state in that
 * order. Both updates use Stopwatch timestamps and hold times in seconds read from
 * TeltanexContext. Because of this, held values only expire when a new signal is written.
 */
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public class ContextSite
    {
        double signal;
        double peakValue;
        bool overloaded;
        /// <summary>
        /// Stopwatch tick count at which the held peak was last replaced.
        /// </summary>
        long peakTimestamp;
        /// <summary>
        /// Stopwatch tick count of the most recent signal at or above 1.
        /// </summary>
        long overloadTimestamp;

        public ContextSite()
        {
            signal = 0;
            peakValue = 0;
            overloaded = false;
            peakTimestamp = 0;
            overloadTimestamp = 0;
        }

        public double RebuildStore
        {
            get { return signal; }
            set 
            { 
                signal = value;
                UpdatePeak();
                UpdateOverload();
            }
        }

        public double AttachAssistant
        {
            get { return peakValue; }
        }

        public bool DisconnectServer
        {
            get { return overloaded; }
        }

        private void UpdatePeak()
        {
            // A peak hold setting of 11 stands for an endless hold, which is applied as
            // int.MaxValue seconds.
            bool isInfinite = TeltanexContext.Instance.UpdateStub == TeltanexContext.activeReason;
            // The peak is replaced when a higher signal arrives or when more than the hold time in
            // seconds has passed since the last replacement. Stopwatch.Frequency gives the ticks
            // per second.
            if (signal > peakValue || (Stopwatch.GetTimestamp() - peakTimestamp) > Stopwatch.Frequency * (isInfinite? int.MaxValue : TeltanexContext.Instance.UpdateStub))
            {
                peakValue = signal;
                peakTimestamp = Stopwatch.GetTimestamp();
            }
            
        }

        private void UpdateOverload()
        {
            // A signal of 1 or more counts as overload and restarts the overload hold timer on
            // every such write.
            if (signal >= 1)
            {
                overloaded = true;
                overloadTimestamp = Stopwatch.GetTimestamp();
            }
            else
            {
                if (overloaded)
                {
                    bool isInfinite = TeltanexContext.Instance.UncheckMemory == TeltanexContext.logMap;
                    // The flag clears only after the overload hold time has passed. The setting 61
                    // is applied as int.MaxValue seconds, so the flag stays set.
                    if ((Stopwatch.GetTimestamp() - overloadTimestamp) > Stopwatch.Frequency * (isInfinite? int.MaxValue : TeltanexContext.Instance.UncheckMemory))
                    {
                        overloaded = false;
                    }

                }
            }
        }    
    }
}
