/*
 * Implements the SetRequestLimit diagnostic command, which asks DanteAPI.Devices to change its
 * global DAPI routing request limit. Execute checks the argument and sends a value request whose
 * callback, OnRequestLimitSet, later reports the outcome and the limit then in effect.
 */
using System;
using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class SetRequestLimitCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        #region IDiagnosticCommand Members
        /// <inheritdoc />
        public override Cmd Cmd => new Cmd("SetRequestLimit", "Sets the global DAPI Routing request limit.",
            Execute, new MandatoryArgument("limit", "Request limit"));
        #endregion

        private void Execute(UserArgumentValues args)
        {
            // Parsed as a signed integer, not unsigned, so a negative value is rejected here.
            if (!args.GetInt32ValueForArgument("limit", out var requestLimit) || requestLimit < 0)
            {
                Console.WriteLine("Please specify a number for the request limit.");
                return;
            }
            // The cast to uint is exact because negative values were rejected above, so an
            // argument of 8 becomes a request for 8; without a Devices object nothing is sent and
            // nothing is printed.
            if (DanteAPI.DevicesExists)
                DanteAPI.Devices.RequestSetRequestLimit(new ValueRequest<uint>((uint) requestLimit)
                {
                    Callback = OnRequestLimitSet
                });
        }

        /// <summary>
        /// Runs when the request completes and prints whether it succeeded, along with the
        /// RequestLimit value read at that moment.
        /// </summary>
        private static void OnRequestLimitSet(ValueRequest<uint> request)
        {
            Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
            Console.WriteLine("Request limit is now {0}", DanteAPI.Devices.RequestLimit);
        }
    }
}
