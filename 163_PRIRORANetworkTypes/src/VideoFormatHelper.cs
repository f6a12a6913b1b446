/*
 * Maps a VideoFormat to its timecode frame rate by grouping formats under a base rate: the 50 and
 * 60 variants share the 25 and 30 rates, drop-frame formats map to the df rates, and unlisted
 * formats give null.
 */
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.NetworkTypes
{
	public static class VideoFormatHelper
	{
		/// <summary>
		/// Obtain the frame rate from the VideoFormat.
		/// </summary>
		public static eFrameRate? GetFrameRate(this VideoFormat videoFormat)
		{
			switch (videoFormat)
			{
				case VideoFormat.PAL24:
				case VideoFormat.Prog720_24:
				case VideoFormat.Prog1080_24: return eFrameRate.FPS24;
				case VideoFormat.PAL25:
				case VideoFormat.Prog720_25:
				case VideoFormat.Prog1080_25:
				case VideoFormat.PAL50:
				case VideoFormat.Prog720_50:
				case VideoFormat.Prog1080_50: return eFrameRate.FPS25;
				case VideoFormat.Prog720_30:
				case VideoFormat.Prog720_60:
				case VideoFormat.Prog1080_30:
				case VideoFormat.Prog1080_60: return eFrameRate.FPS30;
				case VideoFormat.PAL24DF:
				case VideoFormat.Prog720_24DF:
				case VideoFormat.Prog1080_24DF: return eFrameRate.FPS24df;
				case VideoFormat.NTSC30DF:
				case VideoFormat.Prog720_30DF:
				case VideoFormat.NTSC60DF:
				case VideoFormat.Prog1080_30DF:
				case VideoFormat.Prog720_60DF:
				case VideoFormat.Prog1080_60DF: return eFrameRate.FPS30df;

				// Callers must handle null for any format not listed above.
				default: return null;
			}
		}
	}
}
