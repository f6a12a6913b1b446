/*
 * Defines the argument-free "REDISCover" command. Execute hands a RediscoverRequest to the shared
 * DanteAPI browser and returns without waiting for it. The outcome is printed later, when the
 * request's callback passes the completed request to ReportResult.
 */
#region Using Directives
using System;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

using SolteRen.Browsing;
#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class RediscoverCommand : Command
    {
        public RediscoverCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "REDISCover",
                    "Prompts discovery of devices that may have been missed.",
                    Execute);
            }
        }

        private void Execute()
        {
            Browser browser = DanteAPI.Browser;

            // The object initializer sets the callback before RequestRediscover runs, so the
            // handler is already attached when the browser receives the request.
            var request = new RediscoverRequest() { Callback = completedRequest => ReportResult(completedRequest) };
            browser.RequestRediscover(request);
        }

        /// <summary>
        /// Prints one line, chosen only by WasSuccessful.
        /// </summary>
        private static void ReportResult(RediscoverRequest request)
        {
            if ( request.WasSuccessful )
            {
                Console.WriteLine("Rediscovery succeeded.");
                return;
            }
            Console.WriteLine("Rediscovery failed.");
        }
    }
}
