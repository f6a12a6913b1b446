/*
 * Registers a console command that asks the shared DanteAPI.Devices object to reset its request
 * statistics, and does nothing when DanteAPI.DevicesExists is false.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ResetStatsCommand : Command
    {
        public override Cmd Cmd => new Cmd("ResetSTats", "Reset Routing.Devices DAPI request stats", Execute);


        private static void Execute(UserArgumentValues args)
        {
            if (DanteAPI.DevicesExists)
            {
                DanteAPI.Devices.ResetStats();
            }
        }
    }
}
