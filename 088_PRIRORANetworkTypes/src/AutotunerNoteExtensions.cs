/*
 * Tells whether an AutotunerNote is a sharp and computes its equal-tempered frequency from an A4
 * reference, a cents offset and an octave.
 */
using System;

namespace PRIRORA.NetworkTypes
{
    // This convenience class converts the enum values to Double precise (ie normal) values for calculation.
    public static class AutotunerNoteExtensions
    {
        public static bool IsBlackKey(this AutotunerNote note)
        {
            switch (note)
            {
                case AutotunerNote.CSharp: return true;
                case AutotunerNote.DSharp: return true;
                case AutotunerNote.FSharp: return true;
                case AutotunerNote.GSharp: return true;
                case AutotunerNote.ASharp: return true;
                default: return false;
            }
        }
        public static double ToFreq(this AutotunerNote note, double offsetCents = 0.0, double a4ReferenceHz = 440.0, int octave = 4)
        {
            // This is the distance in octaves from A4. A note whose value is 9 at octave 4 returns
            // the reference exactly, while value 0 gives -0.75, so 440 × 2^-0.75 ≈ 261.63 Hz; 1200
            // cents adds one octave.
            var offsetOctave = octave - 4 + ((int)note - 9.0) / 12.0 + offsetCents / 1200.0;
            var offsetFreq = a4ReferenceHz * Math.Pow(2.0, offsetOctave);
            return offsetFreq;
        }
    }
}
