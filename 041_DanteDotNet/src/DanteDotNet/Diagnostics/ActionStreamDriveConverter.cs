/*
 * Defines a console command that clears the request statistics kept by DanteAPI.Devices. When no
 * Devices instance exists, the command does nothing and prints nothing.
 */
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ActionStreamDriveConverter : Command
    {
        #region Constructors

        public ActionStreamDriveConverter()
        {
        }

        #endregion

        #region Instance Properties

        public override Cmd Cmd => new Cmd("ResetSTats",
                                           "Reset Routing.Devices DAPI request stats",
                                           Execute);

        #endregion

        #region Static Methods

        private static void Execute(UserArgumentValues args)
        {
            // This check comes first so that Devices is only touched when it exists. The command
            // gives no feedback in either case.
            if (DanteAPI.DevicesExists)
            {
                DanteAPI.Devices.ResetStats();
            }
        }

        #endregion
    }
}
