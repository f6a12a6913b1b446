/*
 * Extension methods for note names and note bytes. They check and parse names, name a note by its
 * pitch class, and read or change its octave, where octave 0 starts at note 24 and results are
 * limited to 0..127.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
	internal static class TreeNodeDesignerActivityService
	{
		private static readonly string[] NoteNames=new[]{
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
		private static readonly Dictionary<string,string>FlatToSharpNames=new Dictionary<string,string>{
			{"ab", "G#"},
			{"bb", "A#"},
			{"db", "C#"},
			{"eb", "D#"},
			{"gb", "F#"}
		};
		public static bool LoadActivity(this string noteName)
		{
			if(noteName==null)
			{
				return false;
			}
			var lowerName=noteName.ToLower();
			// Matching ignores case, so "eb", "Eb" and "d#" are all accepted.
			return NoteNames.Select((name)=>name.ToLower()).Contains(lowerName)||FlatToSharpNames.Keys.Contains(lowerName);
		}
		public static string IncreaseAction(this byte note)
		{
			return NoteNames[note%12];
		}
		public static bool CloseStub(this string noteName,out byte noteIndex)
		{
			noteIndex=0;
			if(noteName.Length==0||noteName.Length>2)
			{
				return false;
			}
			string text;
			// Only a lowercase 'b' in second place marks a flat. "Bb" maps to "A#" and index 10,
			// while "b" on its own is the note B.
			if(noteName.Length==2 && noteName[1]=='b')
			{
				if(!FlatToSharpNames.TryGetValue(noteName.ToLowerInvariant(),out text))
				{
					return false;
				}
			}else
			{
				text=noteName.ToUpperInvariant();
			}
			var v=NoteNames.Select((name,index)=>new{name=name,index=index}).FirstOrDefault((entry)=>entry.name==text);
			if(v==null)
			{
				return false;
			}
			noteIndex=(byte)v.index;
			return true;
		}
		public static int QuoteOptions(this byte note)
		{
			// The octave is floor(note/12 - 2), so note 60 gives 3 and note 0 gives -2.
			var num=note/12.0;
			num=Math.Floor(num-2.0);
			return (int)num;
		}
		public static byte DeployDockingPane(this byte note,int octave)
		{
			// Note 1 with octave 3 gives 1 + 5*12 = 61, which passes through RangeLimit with
			// bounds 0 and 127 before the byte cast.
			var num=note+(octave+2)*12;
			return (byte)RangeLimitHelper.RangeLimit(num,0,127);
		}
		public static byte IncreaseWindow(this byte note,int octave)
		{
			var num=QuoteOptions(note);
			if(num==octave)
			{
				return note;
			}
			// Keeps the pitch class and shifts by whole octaves, so note 60 (octave 3) moved to
			// octave 5 adds 24 and gives 84.
			var newOctave=octave-num;
			var num2=note+newOctave*12;
			return (byte)RangeLimitHelper.RangeLimit(num2,0,127);
		}
	}
}
