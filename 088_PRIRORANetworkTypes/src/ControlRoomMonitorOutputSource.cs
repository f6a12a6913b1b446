/*
 * Monitor output source choices; the zero value Off is the default.
 */
namespace PRIRORA.NetworkTypes {
    using ProtoBuf;

    public enum ControlRoomMonitorOutputSource {
        Off = 0,
        FilterBypass = 1,
        FilterOutput = 2,
    }
}
