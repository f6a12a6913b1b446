using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Simple class that allows the user from the command line to turn on VerboseTrace traces with a given device name filter. 
    internal sealed class PackageStack : Command
    {
        #region Class fields

        private static readonly Argument rootData = new OptionalArgument("name", "Partial name filter.");

        #endregion

        #region ICommand implementation

        public override Cmd Cmd => new Cmd("SetVerboseFilter", "Sets the trace source to verbose for devices whose names partially match the supplied string.", ToggleClient, rootData);

        #endregion

        #region Private instance methods

        private void ToggleClient(UserArgumentValues outputCollection)
        {
            // The name argument is optional, so leaving it out changes nothing and prints nothing.
            if (!outputCollection.GetValueForArgument(rootData.Name, out string deviceName))
                return;

            Console.WriteLine("Setting routing device trace filter to : {0}.", deviceName);

            // The filter is set through the static Device API, so it applies to every routing
            // device, not one connection.
            SolteRen.Routing.Device.SetVerboseTraceFilter(deviceName);
        }

        #endregion
    }
}
