/*
 * Provides the DisplaySTats console command, exported as a Command, which prints the request
 * statistics of the device collection held by DanteAPI.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [System.ComponentModel.Composition.Export(typeof(Command))]
    internal sealed class DisplayStatsCommand : Command
    {
        // Constructors

        public DisplayStatsCommand()
        {
        }

        // Methods

        private static void DisplayStats(UserArgumentValues args)
        {
            // Without a device collection there is nothing to report, so the command prints
            // nothing.
            if (DanteAPI.DevicesExists)
            {
                DanteAPI.Devices.DisplayStats();
            }
        }

        // Properties

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "DisplaySTats",
                    "Display Routing.Devices DAPI request stats",
                    DisplayStats);
            }
        }
    }
}
