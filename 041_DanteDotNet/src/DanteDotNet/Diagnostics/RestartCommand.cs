/*
 * Defines the argument-free "RESTart" command, which asks the shared DanteAPI browser to restart
 * browsing. Execute submits a RestartRequest and returns at once. ReportResult prints success or
 * failure when the request's callback fires with the completed request.
 */
#region Using Directives
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.DanteDotNet.PluginProviders;

using SolteRen.Browsing;
#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class RestartCommand : Command
    {
        public RestartCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "RESTart",
                    "Restart browsing using last used settings.",
                    Execute);
            }
        }

        private void Execute()
        {
            Browser browser = DanteAPI.Browser;

            // The callback is attached by the initializer before the request is submitted, so no
            // completion is left without a handler.
            var request = new RestartRequest() { Callback = completedRequest => ReportResult(completedRequest) };
            browser.RequestRestart(request);
        }

        /// <summary>
        /// The message depends only on WasSuccessful.
        /// </summary>
        private static void ReportResult(RestartRequest request)
        {
            if ( request.WasSuccessful )
            {
                Console.WriteLine("Restart succeeded.");
                return;
            }
            Console.WriteLine("Restart failed.");
        }
    }
}
