/*
 * Registers the ResetSTats console command. Its handler clears the DanteAPI device collection's
 * request statistics and does nothing when no collection exists.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ResetStatsCommand : Command
    {
        public ResetStatsCommand() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "ResetSTats", "Reset Routing.Devices DAPI request stats", HandleCommand);
            }
        }

        private static void HandleCommand(UserArgumentValues args)
        {
            // The command prints nothing, whether or not a collection exists.
            if (DanteAPI.DevicesExists)
            {
                DanteAPI.Devices.ResetStats();
            }
        }
    }
}
