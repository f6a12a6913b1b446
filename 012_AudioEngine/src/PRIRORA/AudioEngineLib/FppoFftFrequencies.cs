/*
 * Builds, once, 320 ascending bin frequencies from 0 to 23625, with 32 bins per octave and the
 * spacing halving at each octave boundary down to 93.75; BinFreqs returns a fresh copy on each
 * call.
 */
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
    public static class FppoFftFrequencies
    {
        private static readonly List<double> binFreqs;

        static FppoFftFrequencies()
        {
            binFreqs = new List<double>();
            
            double bandWidth = 375;
            double freq = 24000;

            double halfFs = freq * 0.5;

            for (int i = 319; i >= 0; i--)
            {
                freq -= bandWidth;
                binFreqs.Insert(0, freq);

                // Exact equality holds because every step is a binary fraction. At 46.875 the
                // 93.75 floor stops further halving, so the last 64 bins keep a spacing of
                // 2.9296875 and end at 0.
                if (freq.Equals(halfFs) && freq >= 93.75)
                {
                    halfFs *= 0.5;
                    bandWidth *= 0.5;
                }
            }
        }

        public static List<double> BinFreqs
        {
            get { return new List<double>(binFreqs); }
        }
    }
}
