/*
 * Defines the REDISCover command, which asks the shared DanteAPI browser to look again for devices
 * and reports the outcome on the console. The request is handed off with a callback, so the
 * success or failure line appears whenever the browser invokes it, not necessarily before
 * Rediscover returns.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.DanteDotNet.Diagnostics.Browsing;
    using PRIRORA.CmdInterp;
    using System;
    using PRIRORA.DanteDotNet.Browsing;
    using SolteRen.Browsing;

    /// <summary>
    /// A command to prompt Dante-enabled device discovery.
    /// </summary>
    internal sealed class RediscoverCommand : Command
    {

        public override Cmd Cmd
        {
            get { return new Cmd("REDISCover", "Prompts discovery of devices that may have been missed.", Rediscover); }
        }

        private void Rediscover()
        {
            Browser browser = PRIRORA.DanteDotNet.DanteAPI.Browser;

            // The callback only prints, and WasSuccessful picks which of the two messages is
            // shown.
            var request = new RediscoverRequest
            {
                Callback =
                    response =>
                    {
                        if (response.WasSuccessful)
                        {
                            Console.WriteLine("Rediscovery succeeded.");
                        }
                        else
                        {
                            Console.WriteLine("Rediscovery failed.");
                        }
                    }
            };

            browser.RequestRediscover(request);
        }
    }
}
