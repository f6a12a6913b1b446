/*
 * Sets the partial device-name filter that Device uses to choose which routing devices trace
 * verbosely. The filter comes from an optional console argument.
 */
using System;
using PRIRORA.DanteDotNet.Diagnostics;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command that, when executed, sets the routing device trace name filter.
    /// </summary>
    internal sealed class StoreSettingsDriveConverter : Command
    {
        #region Static Fields

        /// <summary>
        /// The argument is declared once and reused, so Cmd registers the same name that Execute
        /// later reads by.
        /// </summary>
        static readonly Argument nameFilterArgument =
            new OptionalArgument("name", "Partial name filter.");

        #endregion

        #region Constructors

        public StoreSettingsDriveConverter()
        {
        }

        #endregion

        #region Instance Properties

        public override Cmd Cmd =>
            new Cmd(
                    "SetVerboseFilter",
                    "Sets the trace source to verbose for devices " +
                    "whose names partially match the supplied string.",
                    Execute,
                    nameFilterArgument);

        #endregion

        #region Instance Methods

        void Execute(UserArgumentValues args)
        {
            string filter;

            // The argument is optional. When it is omitted, the filter is left as it was and
            // nothing is printed.
            if (args.GetValueForArgument(nameFilterArgument.Name, out filter))
            {
                Console.WriteLine(
                                  "Setting routing device trace filter to : {0}.",
                                  filter);
                // The filter goes through a static method on Device, so no device lookup or
                // connection is needed first.
                Device.SetVerboseTraceFilter(filter);
            }
        }

        #endregion
    }
}
