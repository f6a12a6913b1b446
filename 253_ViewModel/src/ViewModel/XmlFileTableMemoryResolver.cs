/*
 * Converts between note names and note numbers. Names parse case-insensitively to a pitch index
 * from 0 to 11, with flats mapped onto the sharp spellings in NoteNames. Numbers map back to a
 * sharp name modulo 12. Octaves count from note 0 as octave -2, so each octave spans 12 numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
    internal static class XmlFileTableMemoryResolver
    {
        private static readonly string[] NoteNames = new[] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        private static readonly Dictionary<string, string> FlatToSharp = new Dictionary<string, string>
            {
                { "ab", "G#" },
                { "bb", "A#" },
                { "db", "C#" },
                { "eb", "D#" },
                { "gb", "F#" }
            };

        public static bool LoadEditor(this string name)
        {
            if (name == null)
                return false;

            var lowerName = name.ToLower();

            // Matching ignores case, so "c#" and "Bb" pass, but flats outside the five keys, such
            // as "Cb", do not.
            return NoteNames.Select(c => c.ToLower()).Contains(lowerName) ||
                   FlatToSharp.Keys.Contains(lowerName);
        }

        public static string CopyResource(this byte note)
        {
            // For example, 61 % 12 is 1, giving "C#".
            return NoteNames[note%12];
        }

        public static bool CheckPath(this string name, out byte noteIndex)
        {
            var currentNote = new NoteMatcher();

            noteIndex = 0;

            // Names with an octave, such as "C#4", are rejected.
            if (name.Length == 0 || name.Length > 2)
                return false;

            // A 'b' in second place, in either case, is treated as a flat; "Eb" maps through its
            // lowercased form to "D#".
            if (name.Length == 2 && char.ToLowerInvariant(name[1]) == 'b')
            {
                if (!FlatToSharp.TryGetValue(name.ToLowerInvariant(), out currentNote.Note))
                    return false;
            }

            else
                currentNote.Note = name.ToUpperInvariant();

            // A lone "b" skips the flat branch and becomes "B"; the upper-casing is needed because
            // matching against NoteNames is case-sensitive.
            var noteOctavePairs = NoteNames.Select((n, i) => new LineListMemoryResolver<string, int>(n, i));
            var noteOctavePair = noteOctavePairs.FirstOrDefault(currentNote.Matches);

            if (noteOctavePair == null)
                return false;

            noteIndex = (byte)noteOctavePair.i;
            return true;
        }

        public static int ExtractComponent(this byte note)
        {
            // Note 60 gives floor(5) - 2 = 3.
            return (int)Math.Floor(note/12d) - 2;
        }

        public static byte ListProcess(this byte note, int octave)
        {
            // Note 0 with octave 3 gives 0 + 5 * 12 = 60.
            return (byte)RangeLimitHelper.RangeLimit(note + (octave + 2)*12, 0, 127);
        }

        public static byte JoinVector(this byte note, int octave)
        {
            var currentOctave = ExtractComponent(note);

            if (currentOctave == octave)
                return note;

            // The pitch class is kept: note 60 (octave 3) moved to octave 1 shifts by -24, giving
            // 36.
            var octaveChange = octave - currentOctave;

            return (byte)RangeLimitHelper.RangeLimit(note + octaveChange*12, 0, 127);
        }

        private sealed class NoteMatcher
        {
            public string Note;

            public bool Matches(LineListMemoryResolver<string, int> pair)
            {
                return pair.n == Note;
            }
        }
    }
}
