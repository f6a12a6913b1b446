/*
 * Extension methods for note names and note numbers: checking a name, naming a number by pitch
 * class, parsing a name to a pitch class, reading an octave and shifting a note to an octave.
 * Names use sharps, and the five flat spellings are mapped onto them. Results that could leave the
 * byte range pass through EnablePane with bounds 0 and 127.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    internal static class ToolbarInvokerServerLayout
    {
        /// <summary>
        /// The array index is the pitch class, with C at 0 and B at 11.
        /// </summary>
        private static readonly string[] NotesList = {"C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B"};
        /// <summary>
        /// Keys are lower case, and only these five flats are accepted.
        /// </summary>
        private static readonly Dictionary<string, string> NoteAliases = new Dictionary<string, string>
        {
            {"ab", "G#"},
            {"bb", "A#"},
            {"db", "C#"},
            {"eb", "D#"},
            {"gb", "F#"}
        };

        /// <summary>
        /// The match ignores case, so "c#", "C#" and "Eb" all pass; a null argument returns false.
        /// </summary>
        public static bool PrintStub(this string notation)
        {
            if (notation == null)
                return false;
            string lowerNotation = notation.ToLower();
            return NotesList
                .Select(ToLowerNoteName)
                .Contains(lowerNotation)
                || NoteAliases.Keys.Contains(lowerNotation);
        }

        public static string DisconnectAspect(this byte note)
        {
            // Uses the pitch class only, so 61 % 12 = 1 gives "C#".
            return NotesList[note%12];
        }

        /// <summary>
        /// Accepts one- or two-character names only; names ending in 'b' or 'B' must be known
        /// flats, and anything else is upper-cased and looked up exactly.
        /// </summary>
        public static bool QuoteReference(this string notation, out byte note)
        {
            // The note is 0 on every false return, and a null notation throws when Length is read.
            note = 0;
            if (notation.Length == 0 || notation.Length > 2)
                return false;

            var name = string.Empty;

            // "Bb" becomes "bb" and maps to "A#"; "Cb" has no alias and fails. A lone "b" has
            // length 1, so it goes to the other branch as "B".
            if (notation.Length == 2 && char.ToLowerInvariant(notation[1]) == 'b')
            {
                if (!NoteAliases.TryGetValue(notation.ToLowerInvariant(), out name))
                    return false;
            }
            else
            {
                name = notation.ToUpperInvariant();
            }

            // Pairs each name with its index, so "A#" matches at 10.
            var match = NotesList.Select(MakeNamePosition).FirstOrDefault(item => item.n == name);

            if (match == null)
                return false;

            note = (byte)match.i;
            return true;
        }

        public static int UncheckMethod(this byte noteNumber)
        {
            // Octave numbering starts at -2: 60 gives 5 - 2 = 3, and 0 gives -2.
            return (int) Math.Floor(noteNumber/12.0) - 2;
        }

        public static byte GenerateDockingPane(this byte noteNumber, int octaves)
        {
            // With pitch class 1 and octaves 3 this gives 1 + 5 * 12 = 61.
            int newNoteNumber = noteNumber + ((octaves + 2)*12);
            return (byte)newNoteNumber.EnablePane(0, 127);
        }

        public static byte DisableWindow(this byte noteNumber, int octaves)
        {
            // Keeps the pitch class: 61 is in octave 3, so moving it to octave 5 adds 2 * 12 and
            // gives 85.
            int currentOctave = noteNumber.UncheckMethod();
            if (currentOctave == octaves)
                return noteNumber;
            int octavesChange = octaves - currentOctave;
            int newNoteNumber = noteNumber + (octavesChange * 12);
            return (byte)newNoteNumber.EnablePane(0, 127);
        }

        #region Helper methods for query syntax

        private static string ToLowerNoteName(this string noteName)
        {
            return noteName.ToLower();
        }

        private static BitmapTypeServerLayout<string, int> MakeNamePosition(this string name, int position)
        {
            return new BitmapTypeServerLayout<string, int>(name, position);
        }

        #endregion
    }
}
