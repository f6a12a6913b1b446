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
    /// A command to issue a restart browsing request at the browser.
    /// </summary>
    internal sealed class RestartCommand : Browsing.Command
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RestartCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // Restart reuses the browser's last settings; this command takes no arguments.
                return new Cmd("RESTart",
                                       "Restart browsing using last used settings.",
                                       Restart);
            }
        }

        /// <summary>
        /// A false result from the browser is reported as a failure.
        /// </summary>
        private void Restart()
        {
            // Ask the browser to restart.
            if (!BrowserProvider.Instance.Browser.Restart())
            {
                // The method returns here so that the request message below is printed only on
                // success.
                Console.WriteLine("Restart failed.");
                return;
            }

            Console.WriteLine("Restart requested.");
        }

    }
}
