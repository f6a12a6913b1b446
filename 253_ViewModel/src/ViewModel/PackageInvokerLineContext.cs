/*
 * Converts between note names, pitch-class indexes 0 to 11 and byte note numbers whose octave is
 * the note divided by 12, minus 2. Names are checked or parsed against a sharps-only table, with
 * flats first mapped to their sharp equivalents, and byte notes map back to names by pitch class.
 * The octave helpers split a note number into its octave and build or shift notes between octaves,
 * passing results through RangeLimit with bounds 0 and 127.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModel
{
    internal static class PackageInvokerLineContext
    {
       
        /// <summary>
        /// The array position is the pitch-class index that DisconnectEditor returns and SortStore
        /// looks up.
        /// </summary>
        private readonly static string[] noteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        /// <summary>
        /// Keys are lower-case, so lookups must lower-case first; there is no entry for cb or fb,
        /// so those names are rejected.
        /// </summary>
        private readonly static Dictionary<string, string> flatNoteNames = new Dictionary<string, string>() {
            { "ab", "G#" },
            {"bb","A#" },
            {"db","C#" },
            {"eb","D#" },
            {"gb","F#" }
        };
        public static bool ConnectToolbox(this string noteName)
        {
            if (noteName == null)
            {
                return false;
            }
            string i = noteName.ToLower();
            return noteNames.Select(name => name.ToLower()).Contains(i) || flatNoteNames.Keys.Contains(i);
        }
        public static string SortStore(this byte note)
        {
            // For example, 61 % 12 = 1 gives C#.
            return noteNames[note % 12];
        }
        public static bool DisconnectEditor(this string noteName, out byte noteIndex)
        {
            noteIndex = 0;
            string i;
            if (noteName.Length == 0 || noteName.Length > 2)
            {
                return false;
            }
            // Flats are resolved before upper-casing, because "bb" would otherwise become "BB". An
            // upper-case 'B' second letter is read as a flat too.
            if (noteName.Length == 2 && char.ToLowerInvariant(noteName[1]) == 'b')
            {
                if (!flatNoteNames.TryGetValue(noteName.ToLowerInvariant(), out i))
                {
                    return false;
                }
            }
            else
            {
                i = noteName.ToUpperInvariant();
            }

            // Only an exact upper-case sharp name matches here, so E# or B# return false.
            var secondAddress = noteNames.Select((name, index) => new Tuple<string, int>(name, index)).FirstOrDefault((entry) => entry.Item1 == i);
            if(secondAddress == null)
            {
                return false;
            }
            noteIndex = (byte)secondAddress.Item2;
            return true;
        }

  
        public static int BatchBuildServer(this byte note)
        {
            // For note 60, floor(5.0) - 2 gives octave 3.
            double octave = Math.Floor(note / 12.0);
            
            return (int)octave - 2;
        }
        public static byte SaveReference(this byte note, int octave)
        {
              // The note is read as a pitch-class index: 0 with octave 3 gives 0 + 5 * 12 = 60.
              return (byte)PRIRORA.UtilsLib.Ranges.RangeLimitHelper.RangeLimit((int)(note + (octave + 2) * 12), 0, 127);
            
        }
        public static byte DetachPackage(this byte note, int octave)
        {
            int baseOctawa = BatchBuildServer(note);
            if(baseOctawa == octave)
            {
                return note;
            }
            else
            {
                // The pitch class is kept: note 60, in octave 3, moved to octave 1 gives 60 - 24 =
                // 36.
                return (byte) PRIRORA.UtilsLib.Ranges.RangeLimitHelper.RangeLimit((int)(note + (octave-baseOctawa) * 12), 0, 127);
            }
        }
    }
}
