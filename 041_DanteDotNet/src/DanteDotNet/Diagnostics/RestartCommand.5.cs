/*
 * Defines the RESTart command, which asks the shared browser from BrowserProvider to restart
 * browsing and reports the outcome on the console.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RestartCommand : Command
    {
        public RestartCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("RESTart", "Restart browsing using last used settings.", Execute);
            }
        }

        private void Execute()
        {
            // Only a true result from Restart reaches the "Restart requested." line; false prints
            // the failure and stops.
            if (!PRIRORA.DanteDotNet.Browsing.BrowserProvider.Instance.Browser.Restart())
            {
                Console.WriteLine("Restart failed.");

                return;
            }

            Console.WriteLine("Restart requested.");
        }
    }
}
