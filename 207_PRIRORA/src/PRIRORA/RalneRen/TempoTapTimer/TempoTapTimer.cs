using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.TempoTapTimer
{
    /// <summary>
    /// class which converts a series of key-taps into a valid tempo
    /// </summary>
    public class TempoTapTimer
    {
        /// <summary>
        /// lower gain on average
        /// </summary>
        private const double LowGain = 0.2;

        /// <summary>
        /// upper gain on tempo variation
        /// </summary>
        private const double HighGain = 1.3;

        /// <summary>
        /// True once a first valid interval has seeded the average.
        /// </summary>
        private bool _mActive;

        /// <summary>
        /// tempo measurement
        /// </summary>
        private double _mAverage;

        /// <summary>
        /// time of last button press, in ticks
        /// </summary>
        private long _mPreviousTimeTicks;

        /// <summary>
        /// Defaults until HandlePrepareData supplies the scaled range of the target.
        /// </summary>
        private double _mTempoMinimum = 1;
        private double _mTempoMaximum = 100;

        /// <summary>
        /// constructor
        /// </summary>
        public TempoTapTimer()
        {
            _mActive = false;
            _mAverage = 0;
            _mPreviousTimeTicks = 0;
        }

        private double TempoMaximu
        {
            // Intervals are accepted up to 250 above the tempo maximum, e.g. 350 ms with the
            // default maximum of 100.
            get { return _mTempoMaximum + 250; }
        }

        /// <summary>
        /// Register a tap
        /// </summary>
        /// <returns>tempo or null if the tempo has bad variation</returns>
        public RealValueEventArgs TapInput()
        {

            RealValueEventArgs valueEventArgs = null;
            // The value is in ticks, not milliseconds; the first tap measures from zero, so the
            // interval is huge and only resets the state.
            var currentTimeMs = DateTime.Now.Ticks;
            var timeSpan = new TimeSpan(currentTimeMs - _mPreviousTimeTicks);
            var inputTempo = timeSpan.TotalMilliseconds;

            // An interval that is too long, or negative because the clock went backwards, resets
            // averaging so the next interval restarts it.
            if (inputTempo > TempoMaximu || inputTempo < 0)
            {
                // tempo is too out of bounds or ticks has wrapped around - restart process
                _mActive = false;
            }
            else
            {
                if (_mActive)
                {
                    // After the first tap, continually calculate tempo.
                    if (inputTempo < _mAverage*HighGain && inputTempo > _mAverage/HighGain)
                    {
                        // tempo is valid; 
                        // recalculate the moving average tempo
                        _mAverage = LowGain*inputTempo + (1 - LowGain)*_mAverage;
                    }
                    else
                    {
                        // An outlier stops averaging and returns null; the next interval seeds a
                        // new average.
                        _mActive = false;
                    }
                }
                else
                {
                    _mActive = true;
                    _mAverage = inputTempo;
                }
                if (_mActive)
                {
                    // The output is clamped to [minimum, maximum], but the unclamped average is
                    // kept for later taps.
                    valueEventArgs = new RealValueEventArgs(Math.Max(Math.Min(_mAverage, _mTempoMaximum), _mTempoMinimum));
                }
            }

            // Updated on every tap, including rejected ones, so each interval is measured from the
            // previous tap.
            _mPreviousTimeTicks = currentTimeMs;
            return valueEventArgs;
        }

        /// <summary>
        /// function called when the console literal data is data-initialised
        /// </summary>
        /// <param name="prepareEventArgs"></param>
        public void HandlePrepareData(RealPrepareEventArgs prepareEventArgs)
        {
            _mTempoMinimum = prepareEventArgs.ScaledMin;
            _mTempoMaximum = prepareEventArgs.ScaledMax;
        }
    }
}
