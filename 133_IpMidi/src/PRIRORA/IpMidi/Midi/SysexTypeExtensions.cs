/*
 * Maps the three known SysexType values to short labels and any other value to "NA", without the
 * assertion that MidiMsgId.Desc makes for unknown ids.
 */
namespace PRIRORA.IpMidi.Midi
{
    public static class SysexTypeExtensions
    {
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
