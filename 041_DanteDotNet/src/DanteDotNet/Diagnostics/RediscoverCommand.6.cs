/*
 * Defines the REDISCover command, which asks the shared browser from BrowserProvider to rediscover
 * devices and prints whether that request failed.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RediscoverCommand : Command
    {
        public RediscoverCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("REDISCover", "Prompts discovery of devices that may have been missed.", Execute);
            }
        }

        private void Execute()
        {
            // A false return prints the failure and returns early, so the success line appears
            // only when Rediscover returns true.
            if (!PRIRORA.DanteDotNet.Browsing.BrowserProvider.Instance.Browser.Rediscover())
            {
                Console.WriteLine("Rediscovery failed.");

                return;
            }

            Console.WriteLine("Rediscovery requested.");
        }
    }
}
