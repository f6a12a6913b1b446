/*
 * Holds fixed titles, default names and hardware counts for the A and B variants. B's title is
 * built from A's, so "SB 16.12" becomes "SB 16.12 B".
 */
namespace PRIRORA.SB_16_12 {
    public static class Constants {
        public const string BrooklynA_Title = "SB 16.12";
        public const string BrooklynB_Title = BrooklynA_Title + " B";
        public const string BrooklynA_DefaultName = "SB1612-Mn";
        public const string BrooklynB_DefaultName = "SB1612-Comp";

        /// <summary>
        /// Variant A has 16 analogue inputs, 8 analogue outputs and 4 digital inputs and outputs.
        /// Variant B has 16 inputs, no outputs and no modules.
        /// </summary>
        public const ushort BrooklynA_AnalogueAudioChannelInputCount = 16;
        public const ushort BrooklynA_AnalogueAudioChannelOutputCount = 8;
        public const ushort BrooklynA_DigitalAudioChannelInputCount = 4;
        public const ushort BrooklynA_DigitalAudioChannelOutputCount = 4;
        public const ushort BrooklynB_AudioChannelInputCount = 16;
        public const ushort BrooklynB_AudioChannelOutputCount = 0;

        public const ushort BrooklynA_DanteModuleCount = 2;
        public const ushort BrooklynB_DanteModuleCount = 0;

        /// <summary>
        /// The fan, PSU and temperature sensor counts carry no variant prefix.
        /// </summary>
        public const ushort FanCount = 1;
        public const ushort PsuCount = 2;
        public const ushort TemperatureSensorCount = 1;
    }
}
