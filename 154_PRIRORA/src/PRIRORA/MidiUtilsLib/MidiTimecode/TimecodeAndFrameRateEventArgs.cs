/*
 * Immutable carrier of a frame rate, a timecode and a positional-locate flag, set once in the
 * constructor and exposed through read-only properties.
 */
using System;
using JetBrains.Annotations;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.MidiUtilsLib.MidiTimecode
{
    [PublicAPI]
	public class TimecodeAndFrameRateEventArgs : EventArgs
	{
		#region Fields
		private readonly CFrameRate myFrameRate;
		private readonly Timecode myTimecode;
		private readonly bool myIsPositionalLocate;
		#endregion

		#region Construction
		public TimecodeAndFrameRateEventArgs(CFrameRate frameRate, Timecode timecode, bool isPositionalLocate)
		{
			myFrameRate = frameRate;
			myTimecode = timecode;
			myIsPositionalLocate = isPositionalLocate;
		}
		#endregion

		#region Members
		public CFrameRate FrameRate
		{
			get
			{
				return myFrameRate;
			}
		}

		public Timecode Timecode
		{
			get
			{
				return myTimecode;
			}
		}

		/// <summary>
		/// MmcLocateDecoder.DecodeLocate always sets this to true, and MtcHandler includes it in
		/// its send trace.
		/// </summary>
		public bool IsPositionalLocate
		{
			get
			{
				return myIsPositionalLocate;
			}
		}
		#endregion
	}
}
