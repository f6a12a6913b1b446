using System.Globalization;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.UtilsLib;

// Tranlation and conversion helper methods
namespace PRIRORA.SyncCard
{
	public static class FrameRateConvert
	{
		public static CFrameRate FrameRateFromStatusBits(Status3Bits bits)
		{
			int fpsValue;

			bool dropFrame;
			// The bits are tested in a fixed order and the first one set wins, so a status with
			// several rate bits set yields the earliest match, for example 25 NDF over 30 NDF.
			if (bits.IsBitSet(Status3Bits.EStatus3Bits.FrameRate25Ndf))
			{
				// 25 FPS NDF no frame drop
				fpsValue = 25;
				dropFrame = false;
			}
			else if (bits.IsBitSet(Status3Bits.EStatus3Bits.FrameRate30Ndf))
			{
				// 30 FPS NDF no frame drop
				fpsValue = 30;
				dropFrame = false;
			}
			else if (bits.IsBitSet(Status3Bits.EStatus3Bits.FrameRate24Ndf))
			{
				// 24 FPS NDF no frame drop
				fpsValue = 24;
				dropFrame = false;
			}
			else if (bits.IsBitSet(Status3Bits.EStatus3Bits.FrameRate25Df))
			{
				// 25 FPS DF frame drop
				fpsValue = 25;
				dropFrame = true;
			}
			else if (bits.IsBitSet(Status3Bits.EStatus3Bits.FrameRate30Df))
			{
				// 30 FPS DF frame drop
				fpsValue = 30;
				dropFrame = true;
			}
			else if (bits.IsBitSet(Status3Bits.EStatus3Bits.FrameRate24Df))
			{
				// 24 FPS DF frame drop
				fpsValue = 24;
				dropFrame = true;
			}
			else
			{
				// No recognised rate bit gives the default rate rather than an error.
				return CFrameRate.DefaultFrameRate;
			}
			return new CFrameRate(fpsValue, dropFrame);
		}
	}

	public static class TimecodeConvert
	{
		public static Timecode SyncCardDataToTimecode(CFrameRate frameRate, byte[] data)
		{
			PriroraAssert.Assert(frameRate != null);
			PriroraAssert.Assert(data.Length >= 4);

			// We expect Timecode in BCD so convert back to HEX to make it useful.
			return new Timecode(frameRate, BcdToByte (data[0]), BcdToByte (data[1]), BcdToByte (data[2]), BcdToByte (data[3]));
		}

		private static byte BcdToByte (byte value)
		{
			// Prints the byte as hex and parses that as decimal, so 0x59 becomes "59" and then 59.
			// A nibble above 9, such as 0x5A, gives "5A", which fails to parse and throws
			// FormatException.
			return System.Convert.ToByte(value.ToString("X", System.Globalization.CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		public static byte[] TimecodeToSyncCardData(TimeFromTimecode time)
		{
			PriroraAssert.Assert(time != null);
			return new[]
			{
				ByteToBcd(time.Hours),
				ByteToBcd(time.Minutes),
				ByteToBcd(time.Seconds),
				ByteToBcd(time.Frames)
			};
		}

		private static byte ByteToBcd(byte value)
		{
			// Prints the decimal value and parses it as hex, so 23 becomes "23" and then 0x23.
			// Values of 100 or more give three digits and overflow a byte, for example "100"
			// parses to 0x100 and throws OverflowException.
			return System.Convert.ToByte(value.ToString(CultureInfo.InvariantCulture), 16);
		}
	}
}
