/*
 * Extends IHostsSerialConnection with a readable OrderSolutionAndAddCommand, a settable connection
 * address and port, and a read-only debug string about whether connecting is allowed.
 */
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice {
    internal interface DomainSerializerDriveConverter : IHostsSerialConnection {
        DialogTokenDriveConverter OrderSolutionAndAddCommand {
            get;
        }

        string ConnectionAddress {
            get;
            set;
        }

        int ConnectionPort {
            get;
            set;
        }

        string ConnectionAllowedDebugString {
            get;
        }
    }
}
