/*
 * Holds the mode, frequency, gain and Q without allowing changes. Calculators that derive their
 * own Q build a new instance instead.
 */
namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public class BiquadParams
    {
        private readonly BiquadMode biquadMode;
        private readonly double freq;
        private readonly double gain;
        private readonly double q;

        public BiquadParams(BiquadMode biquadMode, double freq, double gain, double q)
        {
            this.biquadMode = biquadMode;
            this.freq = freq;
            this.gain = gain;
            this.q = q;
        }

        public BiquadMode BiquadMode
        {
            get { return biquadMode; }
        }

        public double Freq
        {
            get { return freq; }
        }

        /// <summary>
        /// The calculators convert Gain as decibels with 10^(gain/20) or 10^(gain/40), and they
        /// divide Freq by the sample rate in hertz.
        /// </summary>
        public double Gain
        {
            get { return gain; }
        }

        public double Q { get { return q; } }
    }
}
