/*
 * Converts between byte note numbers and the twelve sharp-spelled pitch names, reads a note's
 * octave and moves notes between octaves. Flat names with a trailing b are accepted by mapping
 * them to their sharp equivalent through FlatToSharp. Name matching ignores case. Results of
 * octave arithmetic go through ConnectWindow with bounds 0x00 and 0x7F before the cast to byte.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ViewModel
{
    internal static class NoteNameExtensions
    {
        /// <summary>
        /// The index in this array is the pitch class: 0 is C and 11 is B.
        /// </summary>
        private static readonly string[] NoteNames =
        {
            "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B",
        };

        internal sealed class NameAndIndex<T,TI>
        {
			public T Name { get; private set; }
            public TI Index { get; private set; }

            public NameAndIndex(T name, TI index)
            {
                Name = name;
                Index = index;
            }
        }

        /// <summary>
        /// Keys are lower case, so callers lower the name before looking it up.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> FlatToSharp = new System.Collections.Generic.Dictionary<string, string>
        {
            { "ab", "G#" },
            { "bb", "A#" },
            { "db", "C#" },
            { "eb", "D#" },
            { "gb", "F#" },
        };

        [SuppressMessage("Microsoft.Naming", "CA1720")]
        public static bool IsNoteName(this string name)
        {
            if (name == null) {
                return false;
            }

            string lower = name.ToLower( );
			return NoteNames.Select( ToLowerName ).Contains( lower ) || FlatToSharp.Keys.Contains( lower );
        }

        public static string ToNoteName( this byte note )
        {
            // The remainder picks the pitch class, so 61 gives 1 and "C#", and so does the same
            // pitch in any octave.
            return NoteNames[ note % 12 ];
        }

        [SuppressMessage("Microsoft.Design", "CA1021")]
        [SuppressMessage("Microsoft.Usage", "CA2233")]
        public static bool TryParseNoteName(this string name, out byte noteIndex)
        {
            noteIndex = 0;

            if (name.Length == 0 || name.Length > 2) {
                return false;
            }

			string sharpName;
            // A trailing 'b' in either case marks a flat and is mapped to its sharp. A single "B"
            // is left as the note B.
            if ( name.Length == 2 && char.ToLowerInvariant( name[ 1 ] ) == 'b' ) {
                if ( !FlatToSharp.TryGetValue( name.ToLowerInvariant( ), out sharpName ) ) {
                    return false;
                }
            } else {
                sharpName = name.ToUpperInvariant();
            }

            // Pairs each name with its array index and takes the first exact match. "Eb" becomes
            // "D#" and index 3, and "B" gives 11. A name such as "H" matches nothing.
            NameAndIndex<string, int> match = NoteNames.Select(CreateNameAndIndex).FirstOrDefault(candidate => candidate.Name == sharpName);

            if (match == null) {
                return false;
            }

            noteIndex = (byte)match.Index;
            return true;
        }

        public static int GetOctave(this byte note)
        {
            // Octaves start at -2: notes 0 to 11 are octave -2, and 60 gives 5 - 2 = 3.
            return ( int )Math.Floor( note / 12.0 ) - 2;
        }

        /// <summary>
        /// note is taken as a pitch class from 0 to 11 and added to the octave's first note. For
        /// example, 1 in octave 3 gives 1 + 60 = 61, which GetOctave maps back to 3.
        /// </summary>
        public static byte ToNoteInOctave(this byte note, int octave)
        {
            // ReSharper disable once RedundantCast
            int value = ( note + ( ( octave + 2 ) * 12 ) );
            return ( byte )Utils.TextFileInvokerStubLoader.ConnectWindow( value, 0x00, 0x7F );
        }

        public static byte TransposeToOctave(this byte note, int octave)
        {
            int currentOctave = note.GetOctave();

            if (currentOctave == octave) {
                return note;
            }

            // Moves by whole octaves and keeps the pitch class. For example, 61 (octave 3) moved
            // to octave 1 shifts by -2 octaves and gives 37.
            int shift = octave - currentOctave;
            int value = note + (shift * 12);
            return (byte)Utils.TextFileInvokerStubLoader.ConnectWindow( value, 0x00, 0x7F );
        }

        private static string ToLowerName(string name)
        {
            return name.ToLower( );
        }

        private static NameAndIndex<string, int> CreateNameAndIndex(string name, int index)
        {
            return new NameAndIndex<string, int>(name, index);
        }
    }
}
