/*
 * Implements the RESTart command, which asks the browser to restart browsing. DoIt builds a
 * RestartRequest, attaches a callback that reports success or failure, and passes it to
 * DanteAPI.Browser. DoIt returns after submitting, and the result is printed only by the callback.
 */
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
    internal sealed class RestartCommand : PRIRORA.DanteDotNet.Diagnostics.Browsing.Command
    {
        public RestartCommand()
        {
        }

        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("RESTart", "Restart browsing using last used settings.",
                    DoIt);
            }
        }

        private void DoIt()
        {
            PRIRORA.DanteDotNet.Browsing.Browser browser = DanteAPI.Browser; 

            RestartRequest request = new RestartRequest();

            // Only r.WasSuccessful decides which message is printed.
            request.Callback = r =>
                    {
                        if (r.WasSuccessful)
                            Console.WriteLine("Restart succeeded.");
                        else
                            Console.WriteLine("Restart failed.");
                    };
            
            browser.RequestRestart(request);
        }
    }
}
