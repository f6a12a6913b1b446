/*
 * Holds compile-time constants naming the device and giving its audio channel, power supply and
 * temperature sensor counts.
 */
namespace PRIRORA.D64
{
    public class Constants
    {
        public const string Title = "D64";
        public const string DefaultName = "PRIRORA-NetIO-SBd64";
        /// <summary>
        /// Counts are ushort, so each must stay within 0 to 65535.
        /// </summary>
        public const ushort DigitalAudioChannelInputCount = 64;
        public const ushort DigitalAudioChannelOutputCount = 64;
        public const ushort PsuCount = 2;
        public const ushort TemperatureSensorCount = 1;
    }
}
