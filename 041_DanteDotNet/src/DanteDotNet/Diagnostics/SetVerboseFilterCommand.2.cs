/*
 * Console command that echoes a partial device-name string and passes it to
 * Device.SetVerboseTraceFilter.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SetVerboseFilterCommand : Command
    {
        private static readonly Argument nameFilterArg = new OptionalArgument("name", "Partial name filter.");


        public override Cmd Cmd => new Cmd("SetVerboseFilter", "Sets the trace source to verbose for devices whose names partially match the supplied string.", Execute, nameFilterArg);


        private void Execute(UserArgumentValues args)
        {
            // Only a supplied filter reaches Device.SetVerboseTraceFilter, so running the command
            // without the optional argument prints nothing and leaves the filter untouched by this
            // command.
            if (args.GetValueForArgument(nameFilterArg.Name, out string filter))
            {
                Console.WriteLine("Setting routing device trace filter to : {0}.", filter);
                Device.SetVerboseTraceFilter(filter);
            }
        }
    }
}
