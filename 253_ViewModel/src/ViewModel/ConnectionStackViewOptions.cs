using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
    static class ConnectionStackViewOptions
    {
        private static readonly string[] noteNames =
            { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        private static readonly Dictionary<string, string> flatNames =
            new Dictionary<string, string> { { "ab", "G#" }, { "bb", "A#" }, { "db", "C#" }, { "eb", "D#" }, { "gb", "F#" } };

        /// <summary>
        /// Check if the given string is a note name
        /// </summary>
        /// <param name="name">string to check</param>
        public static bool CheckComponent(this string name)
        {
            if (name == null) return false;

            // Flat keys are stored in lower case, so both lists are compared in lower case.
            string value = name.ToLower();

            return noteNames.Select(n => n.ToLower()).Contains(value) ||
                   flatNames.Keys.Contains(value);
        }

        /// <summary>
        /// Returns the note name of the given note number
        /// </summary>
        /// <param name="note">note number</param>
        public static string CleanAspect(this byte note)
        {
            // Only the pitch class is returned, always as a sharp name, without the octave.
            return noteNames[note % 12];
        }

        public static bool SortVector(this string value, out byte result)
        {
            NoteNameMatcher matcher = new NoteNameMatcher();
            result = 0;

            // Note names are one or two characters, so anything longer is rejected before lookup.
            if (value.Length == 0 || value.Length > 2)
                return false;

            // A trailing 'b' in either case marks a flat, which is mapped to its sharp name before
            // lookup. "B" alone is one character and stays the note B.
            if (value.Length == 2 && char.ToLowerInvariant(value[1]) == 'b')
            {
                if (!flatNames.TryGetValue(value.ToLowerInvariant(), out matcher.name))
                    return false;
            }
            else
            {
                // Upper-casing lets "c#" match "C#"; the matcher compares with ordinal equality.
                matcher.name = value.ToUpperInvariant();
            }

            var match = noteNames.Select((n, i) => new PluginOptionsViewOptions<string, int>(n, i))
                                 .FirstOrDefault(matcher.Matches);

            if (match == null)
                return false;

            result = (byte)match.i;
            return true;
        }

        /// <summary>
        /// Get the octave of the given note number
        /// </summary>
        /// <param name="note">note number</param>
        public static int DisposeGroup(this byte note)
        {
            // Octave numbering starts at -2 for notes 0 to 11; for example note 60 gives 5 - 2 =
            // 3.
            return (int)Math.Floor(note / (double)12) - 2;
        }

        
        public static byte QuoteActivity(this byte note, int octave)
        {
            // Octave -2 starts at note 0, so the base is (octave + 2) * 12; for example note 4
            // with octave 3 gives 4 + 60 = 64. Results outside 0 to 127 are clamped.
            return (byte)RangeLimitHelper.RangeLimit(note + (octave + 2) * 12, 0, 127);
        }

        
        public static byte DisposeStream(this byte note, int octave)
        {
            int currentOctave = note.DisposeGroup();

            // Moving by whole octaves keeps the pitch class unless the result is clamped at 0 or
            // 127.
            if (currentOctave == octave) return note;

            int diff = octave - currentOctave;
            return (byte)RangeLimitHelper.RangeLimit(note + diff * 12, 0, 127);
        }

        private sealed class NoteNameMatcher
        {
            public string name;

            internal bool Matches(PluginOptionsViewOptions<string, int> entry)
            {
                return entry.n == this.name;
            }
        }
    }
}
