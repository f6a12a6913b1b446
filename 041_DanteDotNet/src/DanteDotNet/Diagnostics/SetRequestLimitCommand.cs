/*
 * Handles the SetRequestLimit console command. It reads a non-negative integer and asks the
 * DanteAPI device collection to use it as the global request limit. OnRequestLimitSet runs as that
 * request's callback and prints whether the request succeeded and the limit the collection then
 * reports.
 */
using System;

using SolteRen;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SetRequestLimitCommand : Command
    {
        public SetRequestLimitCommand() { }

        public override Cmd Cmd
        {
            get
            {
                return 
                    new Cmd(
                        "SetRequestLimit", "Sets the global DAPI Routing request limit.",
                        HandleCommand, new MandatoryArgument("limit", "Request limit"));
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            int value;
            // Both failures print the same message: an unparsable value and, say, -5 are each
            // refused, while 0 is accepted.
            if (!args.GetInt32ValueForArgument("limit", out value) || value < 0)
            {
                Console.WriteLine("Please specify a non-negative number for the request limit.");
                return;
            }

            // With no device collection the value is accepted but nothing is sent and nothing is
            // printed.
            if (DanteAPI.DevicesExists)
            {
                // The value is cast to uint; negative input has already been refused above.
                DanteAPI.Devices.RequestSetRequestLimit(
                    new ValueRequest<uint>((uint)value) { Callback = OnRequestLimitSet });
            }
        }

        /// <summary>
        /// The limit is read back from DanteAPI.Devices, so the printed value is whatever the
        /// collection holds when the callback runs, whether or not the request succeeded.
        /// </summary>
        private static void OnRequestLimitSet(ValueRequest<uint> request)
        {
            Console.WriteLine(
                "Request ({0}) {1}",
                request, request.WasSuccessful? "succeeded" : "failed");

            Console.WriteLine(
                "Request limit is now {0}", DanteAPI.Devices.RequestLimit);
        }
    }
}
