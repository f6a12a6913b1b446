/*
 * Sets the global DAPI routing request limit from a console argument. The outcome is reported
 * later, through a callback attached to the request.
 */
using System;
using PRIRORA.DanteDotNet.Diagnostics;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command that, when executed, sets the global DAPI routing request limit.
    /// </summary>
    internal sealed class DeploymentSettingsDriveConverter : Command
    {
        #region Constructors

        public DeploymentSettingsDriveConverter()
        {
        }

        #endregion

        #region Instance Properties

        public override Cmd Cmd =>
            new Cmd(
                    "SetRequestLimit",
                    "Sets the global DAPI Routing request limit.",
                    Execute,
                    new MandatoryArgument("limit", "Request limit"));

        #endregion

        #region Instance Methods

        void Execute(UserArgumentValues args)
        {
            // Negative values are rejected together with unparsable input, which keeps the later
            // cast to uint from wrapping. For instance, -1 would otherwise become 4294967295.
            if (!args.GetInt32ValueForArgument("limit",
                                               out int limit) || limit < 0)
            {
                Console.WriteLine("Please specify a number for the request limit.");

                return;
            }

            // If no Devices instance exists, the command ends without sending anything or printing
            // a message.
            if (DanteAPI.DevicesExists)
            {
                DanteAPI.Devices.RequestSetRequestLimit(
                    new ValueRequest<uint>((uint) limit)
                    {
                        Callback = OnRequestLimitSet
                    });
            }
        }

        /// <summary>
        /// This runs when the request completes, whether it succeeded or not. The limit printed is
        /// read from DanteAPI.Devices at that moment, so it shows the current value rather than the
        /// requested one.
        /// </summary>
        static void OnRequestLimitSet(ValueRequest<uint> input)
        {
            Console.WriteLine("Request ({0}) {1}",
                              input,
                              input.WasSuccessful
                                  ? "succeeded"
                                  : "failed");
            Console.WriteLine("Request limit is now {0}",
                              DanteAPI.Devices.RequestLimit);
        }

        #endregion
    }
}
