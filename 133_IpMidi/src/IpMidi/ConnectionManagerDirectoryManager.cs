/*
 * Builds the device I/O list for an I/O family profile, with one entry for each number that
 * AssignerRegularityHelper.AllRegulars returns for the value 78. The nested factory holds the
 * profile so that the per-number delegate passed to Select can use it. Each entry pairs an Io with
 * exactly one Component.
 */
namespace IpMidi {

    internal class ConnectionManagerDirectoryManager : PRIRORA.IODevice.DeviceIOBuilder {
        public const int windowDisposedAndrootLog = 2147483647;
        private const int                                    logInitializedAndrootLog = 1;

        public ConnectionManagerDirectoryManager () {}

        public override PRIRORA.IODevice.DeviceIO[] BuildDeviceIO (PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile) {
            // The profile is stored before the query is built, and ToArray runs the lazy Select
            // right away, so every entry is created with this profile.
            DeviceIOFactory closure =  new DeviceIOFactory ();
            closure.profile = ioFamilyProfile;
            return System.Linq.Enumerable.ToArray<PRIRORA.IODevice.DeviceIO>(System.Linq.Enumerable.Select (PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars ((PRIRORA.NetworkTypes.AssignerRegularity) 78), new System.Func<int, PRIRORA.IODevice.DeviceIO> (closure.CreateDeviceIO)));
        }

        private sealed class DeviceIOFactory {
            public PRIRORA.SolraLor.IoFamilyProfile profile;

            public DeviceIOFactory () {}

            /// <summary>
            /// The number serves as both the Io index and its name, so 3 gives index 3 named "3".
            /// The ushort cast wraps any value above 65535. The single component always gets index
            /// 1 and the name "1".
            /// </summary>
            internal PRIRORA.IODevice.DeviceIO CreateDeviceIO (int number) {
                PRIRORA.SolraLor.Domains.Io io = new PRIRORA.SolraLor.Domains.Io (this.profile.Slot, (ushort) number, this.profile.IoStyle, number.ToString (), (PRIRORA.SolraLor.Signals) 4, 2147483647u);
                PRIRORA.SolraLor.Domains.Component element = new PRIRORA.SolraLor.Domains.Component (io, (ushort) 1, 1.ToString (), (PRIRORA.SolraLor.Signals) 4, 2147483647u);
                return new PRIRORA.IODevice.DeviceIO (io, new PRIRORA.SolraLor.Domains.Component[1]{element});
            }
        }
    }

}
