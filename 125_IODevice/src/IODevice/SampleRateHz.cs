/*
 * Each member's numeric value is the rate itself in hertz, ranging from 44100 to 192000.
 */
namespace PRIRORA.IODevice
{
    public enum SampleRateHz
    {
		Rate44100 = 44100,
		Rate48000 = 48000,
		Rate88200 = 88200,
		Rate96000 = 96000,
		Rate176400 = 176400,
		Rate192000 = 192000,
	}
}
