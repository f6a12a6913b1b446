/*
 * Converts between note names, pitch-class indices 0 to 11, octave numbers and note numbers kept
 * within 0 to 127. Names use sharp spellings, and five lowercase flat spellings are mapped onto
 * their sharp twins. Octave numbers are taken as the note number divided by 12, minus 2, and the
 * methods that build or move notes use the same offset, so their results line up.
 */
namespace ViewModel
{
    using PRIRORA.UtilsLib.Ranges;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class PartitionTableToolbarProvider
    {
        static readonly string[] NoteNames =
        {
            "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B"
        };

        static readonly Dictionary<string, string> FlatAliases =
            new Dictionary<string, string>
                {
                    { "ab", "G#" },
                    { "bb", "A#" },
                    { "db", "C#" },
                    { "eb", "D#" },
                    { "gb", "F#" },
                };

        /// <summary>
        /// Matching ignores case, so "c#", "C#" and "Bb" all pass and null gives false; flats
        /// outside the alias table, such as "Cb", fail.
        /// </summary>
        public static bool ShowNetwork(this string noteName)
        {
            if (noteName == null)
            {
                return false;
            }

            string lowerNote = noteName.ToLower();
            return NoteNames.Select(s => s.ToLower()).Contains(lowerNote)
                   || FlatAliases.Keys.Contains(lowerNote);
        }

        /// <summary>
        /// The pitch class comes from the remainder, so 61 % 12 = 1 gives "C#" whatever the octave.
        /// </summary>
        public static string AttachWindow(this byte noteNumber)
        {
            return NoteNames[noteNumber % 12];
        }

        /// <summary>
        /// Only one- or two-character names are read, and the sharp name is resolved to its
        /// position in the table: "Eb" becomes "eb", then "D#" and index 3, while "c#" is
        /// upper-cased to "C#" and index 1; on false noteIndex stays 0.
        /// </summary>
        public static bool CopyBuilder(this string noteName, out byte noteIndex)
        {
            noteIndex = 0;

            if (noteName.Length == 0 || noteName.Length > 2)
            {
                return false;
            }

            string note;
            // A 'b' in second place counts as a flat in either case, so "BB" is read as the flat
            // "bb".
            if (noteName.Length == 2 && char.ToLowerInvariant(noteName[1]) == 'b')
            {
                if (!FlatAliases.TryGetValue(noteName.ToLowerInvariant(), out note))
                {
                    return false;
                }
            }
            else
            {
                note = noteName.ToUpperInvariant();
            }

            // Each name is paired with its position, and a null result means no name equalled the
            // normalized note, as with "H".
            ContextProviderToolbarProvider<string, int> kvp =
                NoteNames.Select((name, index) => new ContextProviderToolbarProvider<string, int>(name, index))
                    .FirstOrDefault(p => p.n == note);

            if (kvp == null)
            {
                return false;
            }

            noteIndex = (byte)kvp.i;
            return true;
        }
        /// <summary>
        /// 60 gives floor(5) - 2 = 3, 0 gives -2 and 127 gives 8.
        /// </summary>
        public static int RegisterTreeNode(this byte noteNumber)
        {
            return (int)(Math.Floor(noteNumber / 12d) - 2);
        }

        /// <summary>
        /// This undoes the octave split: index 0 in octave 3 is 0 + 5 * 12 = 60, and results
        /// outside 0 to 127 are limited by RangeLimit.
        /// </summary>
        public static byte OpenCondition(this byte noteIndex, int octave)
        {
            return (byte)RangeLimitHelper.RangeLimit(noteIndex + (octave + 2) * 12, 0, 127);
        }

        /// <summary>
        /// The pitch class stays and whole octaves are added, so 61 (octave 3) sent to octave 5
        /// becomes 61 + 2 * 12 = 85.
        /// </summary>
        public static byte ResolveOutline(this byte noteNumber, int targetOctave)
        {
            int octave = noteNumber.RegisterTreeNode();

            if (octave == targetOctave)
            {
                return noteNumber;
            }

            int offset = targetOctave - octave;
            return (byte)RangeLimitHelper.RangeLimit(noteNumber + offset * 12, 0, 127);
        }
    }
}
