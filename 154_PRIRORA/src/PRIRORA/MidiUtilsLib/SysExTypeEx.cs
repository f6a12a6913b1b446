/*
 * Holds sysex identifier bytes and maps each SysexType to a short label, falling back to "NA" for
 * any value without a case.
 */
using JetBrains.Annotations;

namespace PRIRORA.MidiUtilsLib
{
    [PublicAPI]
    public static class SysExTypeEx
    {
        public const byte PriroraSysExId = 0x2b;
        /// <summary>
        /// Same value that MtcHandler compares the second sysex byte against.
        /// </summary>
        public const byte RealTimeSysExId = 0x7f;

        [NotNull]
        public static string Desc(this SysexType sysexType)
        {
            switch (sysexType)
            {
                case SysexType.DawSysex:
                    return "Daw";
                case SysexType.PriroraSysex:
                    return "Prirora";
                case SysexType.RealtimeSysex:
                    return "Realtime";
                default:
                    return "NA";
            }
        }
    }
}
