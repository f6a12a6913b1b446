/*
 * Defines the REDISCover command, which sends a RediscoverRequest to the shared DanteAPI browser.
 * The result is reported only by the request's callback, which prints success or failure from
 * response.WasSuccessful. Execute itself prints nothing and does not wait for the response.
 */
using System;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using Browsing = PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class CommandRediscover : Browsing.Command
    {
        public override Cmd Cmd
        {
            get
            {
                return new Cmd(   
                    "REDISCover", 
                    "Prompts discovery of devices that may have been missed.",
                    Execute
                    );
            }
        }

        private void Execute()
        {
            Browser  browser = DanteAPI.Browser;

            // The callback is attached through the object initializer, so it is already in place
            // when the request reaches the browser.
            var request = new RediscoverRequest
            {
                Callback = response =>
                {
                    if ( response.WasSuccessful )
                    {
                        Console.WriteLine( "Rediscovery succeeded." );
                    }
                    else
                    {
                        Console.WriteLine( "Rediscovery failed." );
                    }
                }
            };
            browser.RequestRediscover( request );
        }
    }
}
