using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Command to prompt discovery of devices that may have been missed
    /// </summary>
    internal sealed class RediscoverCommand : Command
    {
        public RediscoverCommand()
        {
        }

        /// <summary>
        /// Command component of this class
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // The capitals likely mark the shortest accepted abbreviation.
                return new Cmd("REDISCover", "Prompts discovery of devices that may have been missed.",
                    Rediscover);
            }
        }

        /// <summary>
        /// Once command has been triggered, sends a request
        /// to prompt rediscovery
        /// </summary>
        private void Rediscover()
        {
            var browser = DanteAPI.Browser;

            var request = new SolteRen.Browsing.RediscoverRequest
            {
                Callback = OnRediscoverCompleted
            };

            // Returns before rediscovery completes; the outcome is printed later by the callback.
            browser.RequestRediscover(request);
        }

        /// <summary>
        /// Handler reporting the outcome of the rediscovery
        /// </summary>
        /// <param name="request">Request</param>
        private void OnRediscoverCompleted(SolteRen.Browsing.RediscoverRequest request)
        {
            // Runs when the request completes, so this line can print after the console prompt has
            // already returned.
            Console.WriteLine(request.WasSuccessful ? "Rediscovery succeeded." : "Rediscovery failed.");
        }
    }
}
