using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
    /// <summary>
    /// Helper functions for pitch labels and MIDI pitch values.
    /// </summary>
    internal static class TemplatePartitionOptions
    {
        private static readonly string[] PitchNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        private static readonly Dictionary<string, string> FlatToSharp = new Dictionary<string, string>
        {
            {"ab", "G#"},
            {"bb", "A#"},
            {"db", "C#"},
            {"eb", "D#"},
            {"gb", "F#"}
        }; 

        /// <summary>
        /// Determines if the characters passed in match one of the pitch label names.
        /// </summary>
        /// <param name="text">The string character in question</param>
        /// <returns>True if the characters passed in match one of the pitch labels</returns>
        public static bool ChangeMemory(this string text)
        {
            if (text == null)
                return false;
            var lowered = text.ToLower();
            // The match ignores case, so "c#", "C#" and "Db" all count as pitch names.
            return (PitchNames.Select(q => q.ToLower()).Contains(lowered)) 
                || (FlatToSharp.Keys.Contains(lowered));
        }

        /// <summary>
        /// Gets the name (octave not included) of the *pitch class* of the given MIDIByte pitch.
        /// </summary>
        /// <param name="pitch">The MIDI pitch</param>
        /// <returns>The name of the pitch class</returns>
        public static string RebuildPath(this byte pitch)
        {
            // Pitch modulo 12 gives the pitch class with C as 0, for example 61 gives "C#".
            return PitchNames[pitch % 12];
        }

        /// <summary>
        /// Converts a string to a byte
        /// </summary>
        /// <param name="text">The string to convert</param>
        /// <param name="pitchClass">The pitch class (C = 0) named by the string</param>
        /// <returns>True if the string names a pitch class</returns>
        public static bool DisconnectBitmap(this string text, out byte pitchClass)
        {
            pitchClass = 0;
            // Throws on null; any other length outside one or two characters is rejected.
            if (text.Length == 0 || text.Length > 2) return false;
            string strNote;
            // A b in either case marks a flat, so "BB" is looked up as the flat "bb".
            if ((text.Length == 2) && (char.ToLowerInvariant(text[1]) == 'b'))
            {
                //Handle flats.
                if (!FlatToSharp.TryGetValue(text.ToLowerInvariant(), out strNote))
                    return false;
            }
            else
            {
                // Upper-casing a two-character text ending in '#' or a single letter gives the
                // stored names, for example "f#" gives "F#".
                strNote = text.ToUpperInvariant();
            }
            var q = PitchNames.Select((name, index) => new QueueTokenPartitionOptions<string, int>(name, index)).FirstOrDefault(p => p.n == strNote);
            if (q == null)
            {
                return false;
            }
            pitchClass = (byte)q.i;
            return true;
        }      

        /// <summary>
        /// Converts a MIDI Note byte to an octave representation.
        /// </summary>
        /// <param name="pitch">The MIDI pitch to get the octave of.</param>
        /// <returns>The octave representation of the pitch passed in</returns>
        public static Int32 DisposeFunction(this byte pitch)
        {
            // Octaves are numbered so that pitch 0 is octave -2 and pitch 60 is octave 3.
            return (int) Math.Floor(pitch/12.0) - 2;
        }

        /// <summary>
        /// Converts a semitone representation on a specific octave to a byte value.
        /// </summary>
        /// <param name="pitchClass">The byte representation of the pitch class</param>
        /// <param name="octave">The octave to use in the calculation.</param>
        /// <returns>A byte representing the given pitch class in the given octave</returns>
        public static byte ConnectNode(this byte pitchClass, int octave)
        {
            // Results are clamped to the MIDI range, so pitch class 0 at octave 9 gives 132, which
            // becomes 127.
            return (byte) RangeLimitHelper.RangeLimit(pitchClass + (octave + 2)*12, 0, 127);
        }

        /// <summary>
        /// Changes the octave of a pitch to the specified octave.
        /// </summary>
        /// <param name="pitch">The pitch in question</param>
        /// <param name="octave">The octave of the pitch to change to</param>
        /// <returns>A byte representing the same pitch class as the pitch given, in a different octave</returns>
        public static byte ChangeCommand(this byte pitch, int octave)
        {
            var currentOctave = DisposeFunction(pitch);
            if (currentOctave == octave) return pitch;
            var octaveShift = octave - currentOctave;
            // The shift keeps the pitch class unless the result is clamped; pitch 60 to octave 5
            // gives 84.
            return (byte) RangeLimitHelper.RangeLimit(pitch + octaveShift*12, 0, 127);
        }
    }
}
