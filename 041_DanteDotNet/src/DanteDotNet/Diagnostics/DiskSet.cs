/*
 * Registers a "STats" command that takes a mandatory device name and calls Stats on the device
 * resolved from it, doing nothing when no existing device comes back.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DiskSet : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        public DiskSet()
        {
        }
        public override Cmd Cmd => new Cmd("STats", "routing request stats", ShowStats,
            CommonDiagnostics.MandatoryDeviceNameArg);

        private void ShowStats(UserArgumentValues arguments)
        {
            GetExistingDeviceFromArg(arguments)?.Stats();
        }
    }
}
