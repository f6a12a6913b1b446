using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    public class TempoTapTimer
    {
        private const double SmoothingFactor = 0.2;
        private const double TapTolerance = 1.3;

        private bool prevTempoRunning;

        private double prevTempoMs;

        private long timeOfPrevTempo;

        private double m_TempoMin = 1;

        private double m_TempoMax = 100;

        /// <summary>
        /// Taps further apart than this reset the measurement. With the default max of 100 ms the
        /// timeout is 350 ms; it follows the connected parameter's max.
        /// </summary>
        private double Timeout => m_TempoMax + 250;

        public TempoTapTimer()
        {
            prevTempoRunning = false;
            prevTempoMs = 0;
            timeOfPrevTempo = 0;
        }

        public RealValueEventArgs TapInput()
        {
            RealValueEventArgs ret = null;
            var curTime = DateTime.Now.Ticks;
            var msBetweenCurTimeAndPrevTempo = new TimeSpan(curTime - timeOfPrevTempo).TotalMilliseconds;
            // A negative gap means the clock went backwards, so the measurement restarts.
            if (msBetweenCurTimeAndPrevTempo > Timeout || msBetweenCurTimeAndPrevTempo < 0)
            {
                //If its been a while since the last tempo:
                // * The tempo analyzer should assume we have not gotten a relevant tempo value.
                prevTempoRunning = false;
            }
            else
            {
                if (prevTempoRunning)
                {
                    //If there are at least 2 taps
                    if (msBetweenCurTimeAndPrevTempo < prevTempoMs * TapTolerance &&
                        msBetweenCurTimeAndPrevTempo > prevTempoMs / TapTolerance)
                    {
                        //2 taps are close enough in time. Average this tap and the previous one.
                        prevTempoMs = SmoothingFactor * msBetweenCurTimeAndPrevTempo + (1 - SmoothingFactor) * prevTempoMs;
                    }
                    else
                    {
                        //two taps are not close. this is not a relevant pair of taps.
                        prevTempoRunning = false;
                    }
                }
                else
                {
                    //This is the first tap
                    prevTempoRunning = true;
                    prevTempoMs = msBetweenCurTimeAndPrevTempo;
                }

                if (prevTempoRunning)
                {
                    // Only the reported value is clamped. The internal interval stays unclamped so
                    // that the tolerance checks keep tracking the real tap rate.
                    var tempoToReport = Math.Min(prevTempoMs, m_TempoMax);
                    tempoToReport = Math.Max(tempoToReport, m_TempoMin);
                    ret = new RealValueEventArgs(tempoToReport);
                }
            }

            // This is updated on every tap, including rejected ones, so a reset tap becomes the
            // start of the next interval.
            timeOfPrevTempo = curTime;
            return ret;
        }

        public void HandlePrepareData(RealPrepareEventArgs prepareEventArgs)
        {
            m_TempoMin = prepareEventArgs.ScaledMin;
            m_TempoMax = prepareEventArgs.ScaledMax;
        }
    }
}
