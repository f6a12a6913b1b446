/*
 * Builds one pass-through function for each entry in a fixed table of ten control names, gives
 * each one control and function ids made by prefixing the name, and keeps it paired with the bare
 * name. The wrappers start out pointed at the assigner's empty function. CleanAspect then points
 * all of them at the functions with the bare names under a given regularity and regular, and
 * SortVector sends them back to the empty function.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class EditorEventArgs
	{
		/// <summary>
		/// Read once when the type is first used, so the assigner must already exist by then.
		/// </summary>
		private static readonly FunctionId nameToken = Assigner.TheAssigner.NoFunction.Id;

		/// <summary>
		/// Only the gain entry carries legends; the rest pass null, and all share the green colour.
		/// </summary>
		private static readonly NetworkDictionary[] reasonCount = new NetworkDictionary[]
		{
			new NetworkDictionary("FaderGain" , LedColourType.Green, new[] { "Gain", "Bus Gain" }),
			new NetworkDictionary("FaderToZero" , LedColourType.Green, null),
			new NetworkDictionary("Cue", LedColourType.Green, null),
			new NetworkDictionary("Tone", LedColourType.Green, null),
			new NetworkDictionary("Talkback", LedColourType.Green, null),
			new NetworkDictionary("LocalTalkback", LedColourType.Green, null),
			new NetworkDictionary("Ident", LedColourType.Green, null),
			new NetworkDictionary("OutputSolo", LedColourType.Green, null),
			new NetworkDictionary("Momentary.Talkback", LedColourType.Green, null),
			new NetworkDictionary("Momentary.LocalTalkback", LedColourType.Green, null)
		};

		private readonly List<DatabaseLoader> syncObjectLength = new List<DatabaseLoader>();

		public EditorEventArgs(AssignerRegularity nameToken, int reasonCount, string syncObjectLength)
		{
			foreach (var e in EditorEventArgs.reasonCount)
			{
				string q = e.WrappedFunctionName;

				// For a prefix of "Bus1." and the entry "Cue", the wrapper's own ids use
				// "Bus1.Cue", while CleanAspect targets plain "Cue".
				string di = syncObjectLength + q;

				var @as = new ControlId(di, nameToken, reasonCount);
				var by = new StraightThroughFunction(new FunctionId(di, nameToken, reasonCount), @as, e.WrapperFunctionColour, e.WrapperFunctionLegends);

				this.syncObjectLength.Add(new DatabaseLoader(q, by));
			}

			SortVector();
		}

		public void CleanAspect(AssignerRegularity nameToken, int reasonCount)
		{
			foreach (var e in syncObjectLength)
			{

				string q = e.WrappedFunctionName;
				// The target id drops the prefix, so it differs from the wrapper's own prefixed id
				// whenever the prefix is not empty.
				e.WrapperFunction.AssignToFunction(new FunctionId(q, nameToken, reasonCount));
			}
		}

		public void SortVector()
		{
			foreach (var e in syncObjectLength)
			{
				e.WrapperFunction.AssignToFunction(nameToken);
			}
		}

		private struct NetworkDictionary
		{
			private readonly string nameToken;

			private readonly LedColourType? reasonCount;

			private readonly string[] syncObjectLength;

			public NetworkDictionary(string nameToken, LedColourType? reasonCount = null, string[] syncObjectLength = null)
			{
				this.nameToken = nameToken;
				this.reasonCount = reasonCount;
				this.syncObjectLength = syncObjectLength;
			}

			public string WrappedFunctionName { get { return nameToken; } }

			public LedColourType? WrapperFunctionColour { get { return reasonCount; } }

			public string[] WrapperFunctionLegends { get { return syncObjectLength; } }
		}

		private class DatabaseLoader
		{
			private readonly string nameToken;

			private readonly StraightThroughFunction reasonCount;

			public DatabaseLoader(string nameToken, StraightThroughFunction reasonCount)
			{
				this.nameToken = nameToken;
				this.reasonCount = reasonCount;
			}

			public string WrappedFunctionName { get { return nameToken; } }

			public StraightThroughFunction WrapperFunction { get { return reasonCount; } }
		}
	}
}
