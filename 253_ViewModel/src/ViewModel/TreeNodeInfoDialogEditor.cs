/*
 * Extension helpers for note names and note numbers: checking a name, naming a number, parsing a
 * name into a pitch class, and reading or shifting octaves with results clamped to 0 to 127. Sharp
 * names index a 12-entry table, and flat names map to their sharp equivalents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
	static class TreeNodeInfoDialogEditor
	{
		static readonly string[] NoteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B", };
		static readonly Dictionary<string, string> FlatNoteNames = new Dictionary<string, string>()
		{
			{ "ab", "G#" },
			{ "bb", "A#" },
			{ "db", "C#" },
			{ "eb", "D#" },
			{ "gb", "F#" },
		};

		public static bool EnableQueue(this string text)
		{
			if(text == null) return false;
			var lower = text.ToLower();
			// Matching ignores case, and flats missing from the map, such as Cb or Fb, return
			// false.
			return NoteNames.Select(noteName => noteName.ToLower()).Contains(lower) || FlatNoteNames.Keys.Contains(lower);
		}

		public static string InsertXmlFile(this byte note)
		{
			// Only the pitch class is used, so 61 gives 61 % 12 = 1, which is "C#".
			return NoteNames[note % 12];
		}

		public static bool BatchBuildMemory(this string text, out byte note)
		{
			var matcher = new NoteNameMatcher();
			note = 0;
			// A null text throws at Length here rather than returning false.
			if (text.Length == 0 || text.Length > 2) { return false; }
			// A 'b' in either case marks a flat; the name is mapped to its sharp equivalent, so "Eb"
			// matches "D#" and gives 3.
			if(text.Length == 2 && char.ToLowerInvariant(text[1]) == 'b')
			{
				if(!FlatNoteNames.TryGetValue(text.ToLowerInvariant(), out matcher.Name)) { return false; }
			}
			else
			{
				matcher.Name = text.ToUpperInvariant();
			}
			var match = NoteNames.Select((noteName, index) => new DeploymentSettingsDatabaseEditor<string, int>(noteName, index)).FirstOrDefault(matcher.Matches);
			if(match == null) return false;
			note = (byte)match.i;
			return true;
		}

		public static int JoinCondition(this byte note)
		{
			// Note 60 gives floor(5.0) - 2 = 3, and note 0 gives -2.
			return (int)Math.Floor(note/12.0) -2;
		}

		public static byte SortStream(this byte note, int octave)
		{
			// Note 0 with octave 3 gives 0 + 5 * 12 = 60.
			return (byte)RangeLimitHelper.RangeLimit(note + (octave+2)*12, 0, 127);
		}

		public static byte DisconnectStub(this byte note, int octave)
		{
			var currentOctave = JoinCondition(note);
			if(currentOctave == octave) return note;
			var shift = octave - currentOctave;
			// Moving note 60 to octave 4 shifts it by one octave to 72; a result past 127 is
			// clamped, and the pitch class is then lost.
			return (byte)RangeLimitHelper.RangeLimit(note + shift*12, 0, 127);
		}

		sealed class NoteNameMatcher
		{
			public string Name;
			public bool Matches(DeploymentSettingsDatabaseEditor<string, int> candidate)
			{
				return candidate.n == Name;
			}
		}
	}
}
