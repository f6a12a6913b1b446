/*
 * Groups a title, a default name and fixed channel, PSU and sensor counts as constants.
 */
namespace PRIRORA.D64 
{
    public static class Constants
    {
        /// <summary>
        /// C# const values are copied into each referencing assembly at build time, so changing
        /// them requires rebuilding those assemblies.
        /// </summary>
        public const string Title = "D64";
        public const string DefaultName = "PRIRORA-NetIO-SBd64";
        public const ushort DigitalAudioChannelInputCount = 64;
        public const ushort DigitalAudioChannelOutputCount = 64;
        public const ushort PsuCount = 2;
        public const ushort TemperatureSensorCount = 1;
    }
}
