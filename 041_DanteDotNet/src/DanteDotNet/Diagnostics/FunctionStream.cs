/*
 * Implements STats, which asks the named device for its routing request statistics through
 * Stats(). An unresolved device makes the null-conditional call do nothing.
 */
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class FunctionStream : Command
    {
        public FunctionStream()
        {
            
        }

        public override Cmd Cmd
        {
            get { return new Cmd("STats", "routing request stats", ViewForm, CommonDiagnostics.MandatoryDeviceNameArg); }
        }

        private void ViewForm(UserArgumentValues args)
        {
            GetExistingDeviceFromArg(args)?.Stats();
        }
    }
}
