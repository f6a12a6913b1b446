/*
 * Adds a DisplaySTats console command, with no arguments, that prints request statistics from
 * DanteAPI.Devices.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{

    sealed class PathSettingsDriveConverter : Routing.Command
    {
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("DisplaySTats", "Display Routing.Devices DAPI request stats", ShowStats);
            }
        }

        private static void ShowStats(UserArgumentValues args)
        {
            // DevicesExists is checked first so the command prints nothing, instead of touching
            // Devices, when it is absent.
            if (DanteAPI.DevicesExists)
            {
                DanteAPI.Devices.DisplayStats();
            }
        }
    }
}
