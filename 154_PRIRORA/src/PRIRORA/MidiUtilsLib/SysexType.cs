/*
 * Categories of system exclusive message: realtime, Prirora, DAW, or Unset.
 */
namespace PRIRORA.MidiUtilsLib
{
    public enum SysexType
    {
        RealtimeSysex = 0x0,
        PriroraSysex = 0x1,
        DawSysex = 0x2,
        Unset = 0x3
    }
}
