/*
 * Converts timecodes to and from four binary-coded-decimal bytes, one hex nibble per decimal
 * digit. ReduceSelection encodes hours, minutes, seconds and frames in that order through
 * PublishClient; DeployCommand decodes the first four array bytes through AttachFile into a
 * Timecode.
 */
using System;
using System.Globalization;

using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
	public static class DeploymentScopeAspectToken
	{
		/// <summary>
		/// An array shorter than four bytes throws IndexOutOfRangeException.
		/// </summary>
		public static Timecode DeployCommand(CFrameRate   queryID, byte [] activeFont)
		{
			return new Timecode
						                                                                 (queryID,
			                                                                          AttachFile(activeFont[0]),
		        		                                                              AttachFile(activeFont[1]),
		                		                                                      AttachFile(activeFont[2]),
		                        		                                              AttachFile(activeFont[3]));
		}

		/// <summary>
		/// Reads the hex digits as decimal: 0x25 gives "25", parsed as 25; 0x1A gives "1A" and
		/// throws FormatException.
		/// </summary>
		public static byte AttachFile(byte queryID)
		{
			return Convert.ToByte
						   (queryID.ToString("X"));
		}

		public static byte[] ReduceSelection(TimeFromTimecode queryID)
		{
			byte[] timecodeSections = new byte[4];
			timecodeSections[0] = PublishClient(queryID.Hours);
			timecodeSections[1] = PublishClient(queryID.Minutes);
			timecodeSections[2] = PublishClient(queryID.Seconds);
			timecodeSections[3] = PublishClient(queryID.Frames);

			return timecodeSections;
		}

		/// <summary>
		/// Reads the decimal digits as hex: 25 gives "25", parsed as 0x25 (37); 100 gives 0x100 and
		/// throws OverflowException.
		/// </summary>
		public static byte PublishClient(byte queryID)
		{
			return Convert.ToByte(queryID.ToString(CultureInfo.InvariantCulture), 16);
		}
	}
}
