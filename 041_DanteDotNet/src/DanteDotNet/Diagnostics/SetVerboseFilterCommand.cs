/*
 * Handles the SetVerboseFilter console command. It passes a partial device-name filter to
 * Device.SetVerboseTraceFilter and first echoes the filter to the console.
 */
using SolteRen.Routing;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SetVerboseFilterCommand : Command
    {
        public SetVerboseFilterCommand() { }

        private static readonly Argument nameFilterArg = 
            new OptionalArgument("name", "Partial name filter.");

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "SetVerboseFilter",
                    "Sets the trace source to verbose for devices "
                    + "whose names " + "partially match the supplied string.",
                    HandleCommand, nameFilterArg);
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            string nameFilter;
            // The filter is declared optional, but the handler acts only when one is supplied, so
            // running the command with no argument changes nothing.
            if (args.GetValueForArgument(nameFilterArg.Name, out nameFilter))
            {
                System.Console.WriteLine("Setting routing device trace filter to : {0}.", nameFilter);
                Device.SetVerboseTraceFilter(nameFilter);
            }
        }
    }
}
