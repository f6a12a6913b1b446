using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
    internal static class GroupListBookmarkConverter
    {
        private static readonly string[] NoteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        private static readonly Dictionary<string, string> FlatNoteAliases = new Dictionary<string, string>
        {
            { "ab", "G#" },
            { "bb", "A#" },
            { "db", "C#" },
            { "eb", "D#" },
            { "gb", "F#" }
        };

        /// <summary>
        /// Determines whether the specified string is a valid key or alternative key.
        /// </summary>
        public static bool PublishSelection(this string note)
        {
            if (note == null)
                return false;

            string noteName = note.ToLower();

            // Case is ignored here, so "c#" and "Db" are accepted. Other methods may be stricter
            // about case.
            return NoteNames.Select(s => s.ToLower()).Contains(noteName)
                || FlatNoteAliases.Keys.Contains(noteName);
        }

        /// <summary>
        /// Gets the string name of a note.
        /// </summary>
        public static string UncheckStream(this byte note)
        {
            // Only the pitch class is used, so 61 and 73 both give "C#".
            return NoteNames[note % 12];
        }

        /// <summary>
        /// Gets the value of the note encoded in the string.
        /// </summary>
        public static bool LoadMenu(this string note, out byte noteValue)
        {
            NoteNameMatcher matcher;

            noteValue = 0;

            // Empty strings and anything longer than two characters are rejected, so "C#4" fails.
            // A null string throws an exception here instead of returning false.
            if (note.Length <= 0 || note.Length > 2)
                return false;

            // A 'b' second character is read as a flat in either case, so "BB" is read as the
            // flat "bb".
            if (note.Length == 2 && char.ToLowerInvariant(note[1]) == 'b')
            {
                if (!FlatNoteAliases.TryGetValue(note.ToLowerInvariant(), out matcher.noteName))
                    return false;
            }
            else
            {
                // Lowercase sharps such as "c#" become "C#" and still match.
                matcher.noteName = note.ToUpperInvariant();
            }

            FileScopeBookmarkConverter<string, int> item = NoteNames.Select((s, i) => new FileScopeBookmarkConverter<string, int>(s, i)).FirstOrDefault(matcher.IsMatch);
            if (item == null)
                return false;

            // The result is a pitch class from 0 to 11, with no octave.
            noteValue = (byte)item.i;
            return true;
        }

        /// <summary>
        /// Returns the octave number of a note.
        /// </summary>
        public static int GenerateAssembly(this byte note)
        {
            // Note 60 gives 5 - 2 = 3, and note 0 gives octave -2.
            return (int)Math.Floor(note / 12.0) - 2;
        }

        /// <summary>
        /// Returns a note number (0-127) for a given note and octave number.
        /// </summary>
        public static byte DisconnectPage(this byte note, int octave)
        {
            // The note argument is used as a pitch class, so 1 with octave 3 gives 1 + 5*12 = 61.
            // Results outside 0–127 are clamped.
            return (byte)RangeLimitHelper.RangeLimit(note + (octave + 2) * 12, 0, 127);
        }

        /// <summary>
        /// Set the octave of the note to a given octave without changing the note itself.
        /// </summary>
        public static byte ViewServer(this byte note, int newOctave)
        {
            int octave = GenerateAssembly(note);

            if (octave == newOctave)
                return note;

            int deltaOctave = newOctave - octave;

            // Clamping can change the pitch class at the edges. For example, 120 moved up one
            // octave gives 127.
            return (byte)RangeLimitHelper.RangeLimit(note + deltaOctave * 12, 0, 127);
        }

        private struct NoteNameMatcher
        {
            public string noteName;

            public bool IsMatch(FileScopeBookmarkConverter<string, int> entry) => entry.n == this.noteName;
        }
    }
}
