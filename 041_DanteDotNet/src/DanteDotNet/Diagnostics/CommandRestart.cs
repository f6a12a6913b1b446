/*
 * Defines the RESTart command, which asks the shared DanteAPI browser to restart browsing with a
 * RestartRequest. Execute takes no arguments and returns once the request is handed over; success
 * or failure is printed only from the request's callback.
 */
using System;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using Browsing = PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class CommandRestart : Browsing.Command
    {
        public override Cmd Cmd
        {
            get
            {
                return new Cmd(   
                    "RESTart", 
                    "Restart browsing using last used settings.",
                    Execute
                    );
            }
        }

        private void Execute()
        {
            Browser browser = DanteAPI.Browser;

            var request = new RestartRequest
            {
                Callback = response =>
                {
                    // WasSuccessful is the only part of the response inspected, so no failure
                    // detail is shown.
                    if ( response.WasSuccessful )
                    {
                        Console.WriteLine( "Restart succeeded." );
                    }
                    else
                    {
                        Console.WriteLine( "Restart failed." );
                    }
                }
            };
            browser.RequestRestart( request );
        }
    }
}
