/*
 * Registers the DisplaySTats console command. Its handler asks the DanteAPI device collection to
 * print its request statistics, and does nothing when no collection exists.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DisplayStatsCommand : Command
    {
        public DisplayStatsCommand() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "DisplaySTats", "Display Routing.Devices DAPI request stats", HandleCommand);
            }
        }

        private static void HandleCommand(UserArgumentValues args)
        {
            // The DevicesExists check guards the Devices access, so with no collection the command
            // prints nothing at all.
            if (DanteAPI.DevicesExists)
            {
                DanteAPI.Devices.DisplayStats();
            }
        }
    }
}
