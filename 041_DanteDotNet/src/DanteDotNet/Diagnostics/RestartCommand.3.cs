using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Command to restart browsing using the last used settings
    /// </summary>
    internal sealed class RestartCommand : Command
    {
        /// <summary>
        /// Creates command to restart browsing
        /// </summary>
        public RestartCommand()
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
                return new Cmd("RESTart", "Restart browsing using last used settings.",
                    Restart);
            }
        }

        /// <summary>
        /// Once command has been triggered, sends a request
        /// to restart browsing
        /// </summary>
        private void Restart()
        {
            var browser = DanteAPI.Browser;

            var request = new SolteRen.Browsing.RestartRequest
            {
                Callback = OnRestartCompleted
            };

            // Returns before the restart completes; the outcome is printed later by the callback.
            browser.RequestRestart(request);
        }

        /// <summary>
        /// Handler reporting the outcome of the restart
        /// </summary>
        /// <param name="request">Request</param>
        private void OnRestartCompleted(SolteRen.Browsing.RestartRequest request)
        {
            // Runs when the request completes, so this line can print after the console prompt has
            // already returned.
            Console.WriteLine(request.WasSuccessful ? "Restart succeeded." : "Restart failed.");
        }
    }
}
