using System;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SetRequestLimitCommand : Command
    {
        public override Cmd Cmd => new Cmd("SetRequestLimit", "Sets the global DAPI Routing request limit.", Execute, new MandatoryArgument("limit", "Request limit"));


        private void Execute(UserArgumentValues args)
        {
            // Non-numeric or negative input is reported here; the parsed value is signed and is converted to
            // uint below.
            if (!args.GetInt32ValueForArgument("limit", out int limit) || limit < 0)
            {
                Console.WriteLine("Please specify a non-negative number for the request limit.");
            }
            else
            {
                if (DanteAPI.DevicesExists)
                {
                    // The cast to uint does not check the sign, so negative limits are rejected
                    // above; nothing is sent when the devices object is
                    // absent.
                    DanteAPI.Devices.RequestSetRequestLimit(new ValueRequest<uint>((uint) limit) {Callback = OnRequestLimitSet});
                }
            }
        }


        /// <summary>
        /// Runs when the request completes and prints the limit the devices object then reports,
        /// which may differ from the value asked for.
        /// </summary>
        private static void OnRequestLimitSet(ValueRequest<uint> request)
        {
            Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
            Console.WriteLine("Request limit is now {0}", DanteAPI.Devices.RequestLimit);
        }
    }
}
