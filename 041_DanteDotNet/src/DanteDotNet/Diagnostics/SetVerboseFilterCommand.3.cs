/*
 * Defines SetVerboseFilter, which passes a partial name string to Device.SetVerboseTraceFilter.
 * Per the help text, devices whose names match that string get verbose tracing. When the optional
 * name is omitted, nothing is printed or changed.
 */
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Sets the routing device trace filter.
    /// </summary>
    internal sealed class SetVerboseFilterCommand : Command
    {
        private static readonly Argument NameFilterArg = new OptionalArgument("name", "Partial name filter.");

        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SetVerboseFilter",
                    "Sets the trace source to verbose for devices whose names partially match the supplied string.",
                    Execute, NameFilterArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            string filter;

            // The filter is applied only when the name argument was supplied, so running the
            // command without one leaves the current filter as it is.
            if (args.GetValueForArgument(NameFilterArg.Name, out filter))
            {
                Console.WriteLine("Setting routing device trace filter to : {0}.", filter);

                Device.SetVerboseTraceFilter(filter);
            }
        }
    }
}
