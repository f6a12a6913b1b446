/*
 * Implements the SetVerboseFilter diagnostic command, which passes a partial device name to
 * Device.SetVerboseTraceFilter so that matching routing devices trace verbosely, and echoes the
 * filter first.
 */
using System.ComponentModel.Composition;
using SolteRen.Routing;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class SetVerboseFilterCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        private static readonly Argument nameFilterArgument = new OptionalArgument("name", "Partial name filter.");

        #region IDiagnosticCommand Members
        /// <inheritdoc />
        public override Cmd Cmd => new Cmd("SetVerboseFilter",
            "Sets the trace source to verbose for devices whose names partially match the supplied string.",
            Execute, nameFilterArgument);
        #endregion

        private void Execute(UserArgumentValues args)
        {
            // The name argument is optional; when it is omitted the command does nothing and
            // prints nothing, so the current filter is left unchanged.
            if (args.GetValueForArgument(nameFilterArgument.Name, out var filter))
            {
                System.Console.WriteLine("Setting routing device trace filter to : {0}.", filter);
                Device.SetVerboseTraceFilter(filter);
            }
        }
    }
}
