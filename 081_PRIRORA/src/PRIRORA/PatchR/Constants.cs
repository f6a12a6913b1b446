/*
 * Holds compile-time device constants: the display name and default name, plus fixed counts of
 * analogue and digital audio channels, GPI inputs and outputs, PSUs and temperature sensors.
 */
namespace PRIRORA.PatchR
{
    public static class Constants
    {
        public const string Title = "PatchR";
        public const string DefaultName = "Vendor-NetIO-PatchR";

        public const ushort AnalogueAudioChannelInputCount = 16;
        public const ushort AnalogueAudioChannelOutputCount = 16;

        public const ushort AnalogueAudioChannelInputsWithMicCount = 4;
        public const ushort AnalogueAudioChannelInputWithMic0 = 9;
        /// <summary>
        /// The array is built from Mic0 by offsets, so it holds 9, 10, 11 and 12. These are the
        /// same values as the separate Mic1 to Mic3 constants below, and its four entries match the
        /// mic input count.
        /// </summary>
        public static readonly ushort[] AnalogueAudioChannelInputsWithMic = new ushort[]
        {
            AnalogueAudioChannelInputWithMic0,
            AnalogueAudioChannelInputWithMic0 + 1,
            AnalogueAudioChannelInputWithMic0 + 2,
            AnalogueAudioChannelInputWithMic0 + 3,
        };
        public const ushort AnalogueAudioChannelInputWithMic1 = 10;
        public const ushort AnalogueAudioChannelInputWithMic2 = 11;
        public const ushort AnalogueAudioChannelInputWithMic3 = 12;
        public const ushort DigitalAudioChannelInputCount = 16;
        public const ushort DigitalAudioChannelOutputCount = 16;

        public const ushort GpiInputCount = 4;
        public const ushort GpiOutputCount = 4;

        public const ushort PsuCount = 2;
        public const ushort TemperatureSensorCount = 1;
    }
}
