/*
 * Defines the RESTart command, which asks the shared DanteAPI browser to restart browsing and
 * reports the outcome on the console. The request carries its own callback, so the success or
 * failure line is written whenever the browser calls back, not necessarily before Restart returns.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using SolteRen.Browsing;
    using PRIRORA.DanteDotNet.Diagnostics.Browsing;
    using PRIRORA.CmdInterp;
    using System;
    using PRIRORA.DanteDotNet.Browsing;

    /// <summary>
    /// A command to restart browsing using last-used settings.
    /// </summary>
    internal sealed class RestartCommand : Command
    {

        public override Cmd Cmd
        {
            get { return new Cmd("RESTart", "Restart browsing using last used settings.", Restart); }
        }

        private void Restart()
        {
            Browser browser = PRIRORA.DanteDotNet.DanteAPI.Browser;

            // The callback is the only output; WasSuccessful selects one of the two messages.
            var request = new RestartRequest
            {
                Callback =
                    response =>
                    {
                        if (response.WasSuccessful)
                        {
                            Console.WriteLine("Restart succeeded.");
                        }
                        else
                        {
                            Console.WriteLine("Restart failed.");
                        }
                    }
            };

            browser.RequestRestart(request);
        }
    }
}
