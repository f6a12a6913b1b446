/*
 * Converts between note names and byte note numbers: the number modulo 12 picks a sharp-spelled
 * name, and each 12 steps is one octave, with note 0 in octave -2. Flat spellings are mapped to
 * their sharp equivalents before lookup. Octave moves keep results within 0–127.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
	internal static class NoteNameExtensions
	{
		private static readonly string[] noteNames = new string[]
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
		/// Keys are lower-case and cover only the five flats shown, so "cb" or "fb" fail to parse.
		/// </summary>
		private static readonly Dictionary<string, string> flatNoteNames = new Dictionary<string, string>
		{
			{
				"ab",
				"G#"
			},
			{
				"bb",
				"A#"
			},
			{
				"db",
				"C#"
			},
			{
				"eb",
				"D#"
			},
			{
				"gb",
				"F#"
			}
		};

		public static bool IsNoteName(this string text)
		{
			if (text == null)
			{
				return false;
			}
			var s = text.ToLower();
			return System.Linq.Enumerable.Contains(System.Linq.Enumerable.Select(noteNames, noteName => noteName.ToLower()), s) || System.Linq.Enumerable.Contains(flatNoteNames.Keys, s);
		}

		/// <summary>
		/// Only the pitch class survives: 61 % 12 = 1 gives "C#" in any octave.
		/// </summary>
		public static string ToNoteName(this byte note) => noteNames[note % 12];

		public static bool TryParseNoteName(this string text, out byte note)
		{
			string name;
			note = 0;
			if (text.Length == 0 || text.Length > 2)
			{
				return false;
			}
			// A flat needs a 'b' as second character, in either case. "Bb" and "BB" both map to
			// "A#".
			if (text.Length == 2 && char.ToLowerInvariant(text[1]) == 'b')
			{
				if (!flatNoteNames.TryGetValue(text.ToLowerInvariant(), out name))
				{
					return false;
				}
			}
			else
			{
				name = text.ToUpperInvariant();
			}
			// Finds the table index of the matching name; for example, "b" upper-cased to "B"
			// gives 11.
			var ts = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Select(noteNames, (string noteName, int index) => new ClientListConditionInfo<string, int>(noteName, index)), pair => pair.n == name);
			if (ts == null)
			{
				return false;
			}
			note = (byte)ts.i;
			return true;
		}

		/// <summary>
		/// For note 60, floor(60 / 12.0) = 5, and 5 minus 2 gives octave 3.
		/// </summary>
		public static int GetOctave(this byte note) => (int)Math.Floor(note / 12.0) - 2;

		/// <summary>
		/// For noteIndex 0 and octave 3, 0 + 5 * 12 gives 60, which is then passed to RangeLimit
		/// with bounds 0 and 127.
		/// </summary>
		public static byte ToNoteInOctave(this byte noteIndex, int octave) => (byte)RangeLimitHelper.RangeLimit<int>(noteIndex + (octave + 2) * 12, 0, 127);

		public static byte MoveToOctave(this byte note, int octave)
		{
			var num = GetOctave(note);
			if (num == octave)
			{
				return note;
			}
			// Shifts by whole octaves so the pitch class is kept: note 64 in octave 3 moved to
			// octave 5 adds 2 * 12, giving 88.
			var num2 = octave - num;
			return (byte)RangeLimitHelper.RangeLimit<int>(note + (num2 * 12), 0, 127);
		}
	}
}
