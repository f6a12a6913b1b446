/*
 * Holds the titles, default names and hardware counts for two device variants. The A constants
 * describe 32 analogue inputs, 16 analogue outputs, 8 digital inputs and outputs, 4 channel switch
 * inputs and 2 modules. The B constants give 32 inputs and zero outputs, switches and modules.
 * Fan, power supply and temperature sensor counts are shared by both.
 */
namespace PRIRORA.SB_32_24
{
    public static class Constants
    {
        public const string BrooklynA_Title = "SB 32.24";
        public const string BrooklynB_Title = "SB 32.24 B";
        public const string BrooklynA_DefaultName = "SB3224-Mn";
        public const string BrooklynB_DefaultName = "SB3224-Comp";

        public const ushort BrooklynA_AnalogueAudioChannelInputCount = 32;
        public const ushort BrooklynA_AnalogueAudioChannelOutputCount = 16;
        public const ushort BrooklynA_DigitalAudioChannelInputCount = 8;
        public const ushort BrooklynA_DigitalAudioChannelOutputCount = 8;

        /// <summary>
        /// B has a single input count and a single output count, with no analogue or digital split.
        /// </summary>
        public const ushort BrooklynB_AudioChannelInputCount = 32;
        public const ushort BrooklynB_AudioChannelOutputCount = 0;

        public const ushort BrooklynA_ChannelSwitchInputCount = 4;
        public const ushort BrooklynB_ChannelSwitchInputCount = 0;

        public const ushort BrooklynA_DanteModuleCount = 2;
        public const ushort BrooklynB_DanteModuleCount = 0;

        public const ushort FanCount = 2;
        public const ushort PsuCount = 2;
        public const ushort TemperatureSensorCount = 1;
    }
}
