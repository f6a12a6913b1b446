/*
 * Implements the REDISCover command, which asks the browser to rediscover devices. DoIt builds a
 * RediscoverRequest, attaches a callback that prints success or failure from the request's result,
 * and submits it to DanteAPI.Browser. The outcome message comes from the callback, not from DoIt
 * itself.
 */
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
    internal sealed class RediscoverCommand : PRIRORA.DanteDotNet.Diagnostics.Browsing.Command
    {
        public RediscoverCommand()
        {
        }

        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("REDISCover", "Prompts discovery of devices that may have been missed.", 
                    DoIt);
            }
        }

        private void DoIt()
        {
            PRIRORA.DanteDotNet.Browsing.Browser browser = DanteAPI.Browser;

            RediscoverRequest request = new RediscoverRequest();

            // The callback is set before submission, so the request already carries its handler
            // when it is sent.
            request.Callback = r =>
                    {
                        if (r.WasSuccessful)
                            Console.WriteLine("Rediscovery succeeded.");
                        else
                            Console.WriteLine("Rediscovery failed.");
                    };
            
            browser.RequestRediscover(request);
        }
    }
}
