/*
 * Converts between note names and byte note numbers, and splits a note number into pitch class and
 * octave. Names are stored as sharps, and the accepted flats are mapped to their sharp equivalents
 * before lookup. A note's pitch class is its position in the twelve-name table, and its octave is
 * the note divided by 12, minus 2. A parsed name therefore gives a pitch class from 0 to 11, which
 * CombineWithOctave turns into a full note number limited by RangeLimit to 0..127.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel {
    static internal class NoteNameExtensions {
        /// <summary>
        /// The index in this table is the pitch class, from 0 for C through 11 for B.
        /// </summary>
        private static readonly string[] NoteNames =
        {
            "C", "C#", "D", "D#", "E", "F", "F#",
            "G", "G#", "A", "A#", "B"
        };
        /// <summary>
        /// The keys are lowercase because both callers lowercase the input before lookup; there are
        /// no entries for cb or fb.
        /// </summary>
        private static readonly Dictionary<string,string> FlatNoteNames =
            new Dictionary<string, string> {
                { "ab", "G#" },
                { "bb", "A#" },
                { "db", "C#" },
                { "eb", "D#" },
                { "gb", "F#" }
            };

        public static bool IsValidNoteName(this string name) {
            if (name == null) {
                return false;
            }
            string outputPlugin = name.ToLower();
            // Both tables are compared case-insensitively, so "a#", "A#" and "Bb" all pass.
            return (NoteNames.Select(item => item.ToLower()).Contains(outputPlugin)
                    || FlatNoteNames.Keys.Contains(outputPlugin));
        }

        public static string ToNoteName(this byte note) {
            // Only the pitch class is named and the octave is dropped: 61 % 12 is 1, which gives
            // "C#".
            return NoteNames[note%12];
        }

        public static bool TryParseNoteName(this string name, out byte note) {
            string mnaeinum;
            note = 0;
            // name must not be null, because Length is read first; note stays 0 on every false
            // return.
            if (name.Length == 0 || name.Length > 2) {
                return false;
            }
            // A 'b' in second place, in either case, marks a flat. "Bb" is read as a flat, but "cb"
            // and "fb" are rejected.
            if (name.Length == 2 && char.ToLowerInvariant(name[1]) == 'b') {
                if (!FlatNoteNames.TryGetValue(name.ToLowerInvariant(), out mnaeinum)) {
                    return false;
                }
            } else {
                mnaeinum = name.ToUpperInvariant();
            }
            // This finds the index of the exact uppercase name: "Db" becomes "C#" through the flat
            // table and yields 1, and "b" becomes "B" and yields 11.
            var octavenum = NoteNames.Select((n, i) => new { n, i }).
                FirstOrDefault(item => item.n == mnaeinum);
            if (octavenum == null) {
                return false;
            }
            note = (byte)octavenum.i;
            return true;
        }

        public static int GetOctave(this byte note) {
            // note is never negative, so Floor matches integer division: 0 gives -2, 60 gives 3
            // and 127 gives 8.
            return (int) Math.Floor(note/12d) - 2;
        }

        public static byte CombineWithOctave(this byte note, int octave) {
            // note is expected to be a pitch class: 1 with octave 3 gives 1 + 5*12 = 61, which
            // GetOctave maps back to 3.
            return (byte)((note + (octave + 2)*12).RangeLimit(0, 127));
        }

        public static byte ChangeOctave(this byte note, int octave) {
            int currentOctave = GetOctave(note);
            if (currentOctave == octave) {
                return note;
            }
            // The pitch class is kept and only whole octaves are added: 61 (octave 3) moved to
            // octave 5 shifts by 24 to 85, and the result is limited by RangeLimit to 0..127.
            int octaveShift = octave - currentOctave;
            return (byte) ((note + octaveShift*12).RangeLimit(0, 127));
        }
    }
}
