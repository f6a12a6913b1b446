/*
 * Converts between note names and note numbers on a twelve-note sharp scale, and accepts five flat
 * spellings as aliases. Names map to indexes 0 to 11 counted from C, and numbers map back through
 * modulo 12. Octaves come from dividing by 12 and subtracting 2, so note 60 is in octave 3. Octave
 * moves add multiples of 12 and pass the result to RangeLimit with bounds 0 and 127.
 */
namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UtilsLib.Ranges;

    internal static class FunctionStackGroupAttribute
    {
        /// <summary>
        /// The array index is the pitch class, so the order from C up to B must not change.
        /// </summary>
        private static readonly string[] NoteNames =
        {
            "C",
            "C#",
            "D",
            "D#",
            "E",
            "F",
            "F#",
            "G",
            "G#",
            "A",
            "A#",
            "B"
        };

        /// <summary>
        /// Keys are lowercase and hold only these five flats, so "cb" and "fb" are not recognised.
        /// </summary>
        private static readonly Dictionary<string, string> FlatNoteNames = new Dictionary<string, string>
        {
            {"ab", "G#"},
            {"bb", "A#"},
            {"db", "C#"},
            {"eb", "D#"},
            {"gb", "F#"}
        };

        /// <summary>
        /// The match ignores case, so "c#", "C#" and "EB" all return true, and null returns false.
        /// </summary>
        public static bool AttachConnection(this string noteName)
        {
            if (noteName == null)
            {
                return false;
            }

            string lowerNote = noteName.ToLower();

            return NoteNames.Select(note => note.ToLower()).Contains(lowerNote)
                   || FlatNoteNames.Keys.Contains(lowerNote);
        }

        public static string DeployControl(this byte noteNumber)
        {
            // For example, 61 % 12 = 1 gives "C#", and 72 gives "C".
            return NoteNames[noteNumber % 12];
        }

        public static bool PublishGroup(this string noteName, out byte noteIndex)
        {
            string sharpName;

            noteIndex = 0;

            if (noteName.Length == 0 || noteName.Length > 2)
            {
                return false;
            }

            // A 'b' second character is read as a flat in either case, so "Bb" gives A#, and a
            // single "B" stays the note B.
            if (noteName.Length == 2 && char.ToLowerInvariant(noteName[1]) == 'b')
            {
                if (!FlatNoteNames.TryGetValue(noteName.ToLowerInvariant(), out sharpName))
                {
                    return false;
                }
            }
            else
            {
                sharpName = noteName.ToUpperInvariant();
            }

            // Each name is paired with its position in NoteNames, and the first pair whose name
            // equals sharpName is taken. No match, as with "E#", returns false and leaves
            // noteIndex at 0.
            var result =
                NoteNames.Select((name, index) => new FormHelperGroupAttribute<string, int>(name, index))
                         .FirstOrDefault(pair => pair.n == sharpName);

            if (result == null)
            {
                return false;
            }

            noteIndex = (byte)result.i;
            return true;
        }

        public static int AddSelection(this byte noteNumber)
        {
            // A byte is never negative, so this is integer division by 12: 0 gives -2 and 127
            // gives 8.
            return (int)Math.Floor(noteNumber / (double)NoteNames.Length) - 2;
        }

        public static byte ShowTreeNode(this byte noteNumber, int octave)
        {
            // Works best with a pitch class 0 to 11: C# (1) in octave 3 gives 1 + 5 * 12 = 61.
            return (byte)RangeLimitHelper.RangeLimit(noteNumber + ((octave + 2) * NoteNames.Length), 0,
                                               127);
        }

        public static byte RemoveDrive(this byte noteNumber, int octave)
        {
            int currentOctave = noteNumber.AddSelection();

            if (currentOctave == octave)
            {
                // Returns early with no range step, so the note comes back exactly as passed in.
                return noteNumber;
            }

            int octaveChange = octave - currentOctave;

            // Keeps the pitch class and moves by whole octaves: 62 in octave 3 moved to octave 4
            // gives 62 + 12 = 74.
            return (byte)RangeLimitHelper.RangeLimit(noteNumber + (octaveChange * NoteNames.Length), 0,
                                               127);
        }
    }
}
