using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Class that encapsulates printing (to console) information related to the routing API request "health" including time-to-completion.
    internal sealed class PackageToken : Command
    {
        #region Private instance methods

        private void BatchBuildCommand(UserArgumentValues outputCollection)
        {
            var device = GetExistingDeviceFromArg(outputCollection);

            // An unknown device ends the command silently; Stats does its own output.
            device?.Stats();
        }

        #endregion

        #region ICommand implementation

        public override Cmd Cmd => new Cmd("STats", "routing request stats", BatchBuildCommand, CommonDiagnostics.MandatoryDeviceNameArg);

        #endregion
    }
}
