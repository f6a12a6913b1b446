using System;
using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using Browsing = PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command to issue a rediscovery request at the browser.
    /// </summary>
    internal sealed class RediscoverCommand : Browsing.Command
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RediscoverCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // The command takes no arguments.
                return new Cmd("REDISCover",
                                       "Prompts discovery of devices that may have been missed.",
                                       Rediscover);
            }
        }

        /// <summary>
        /// A false result from the browser is reported as a failure, and no request message is
        /// printed.
        /// </summary>
        private void Rediscover()
        {
            // Ask the browser to rediscover.
            if (!BrowserProvider.Instance.Browser.Rediscover())
            {
                // The method returns here so that the request message below is printed only on
                // success.
                Console.WriteLine("Rediscovery failed.");
                return;
            }

            Console.WriteLine("Rediscovery requested.");
        }

    }
}
