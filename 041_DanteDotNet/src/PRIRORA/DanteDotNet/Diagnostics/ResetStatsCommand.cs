/*
 * Implements the ResetSTats diagnostic command, which resets the DAPI request statistics held by
 * DanteAPI.Devices.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class ResetStatsCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        #region IDiagnosticCommand Members
        public override Cmd Cmd =>
            new Cmd("ResetSTats", "Reset Routing.Devices DAPI request stats", Execute);
        #endregion

        private static void Execute(UserArgumentValues args)
        {
            // When no Devices object exists, the command does nothing and prints nothing.
            if (DanteAPI.DevicesExists)
                DanteAPI.Devices.ResetStats();
        }
    }
}
