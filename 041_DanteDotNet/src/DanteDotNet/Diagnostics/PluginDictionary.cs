/*
 * Registers the Disconnect command, which sends a plain DomainHandlerRequest to the current domain
 * handler to end its connection to the domain manager.
 */
using System;
using SolteRen.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet.Domains;



namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Class for "Disconnect" command
    /// </summary>
    internal sealed class PluginDictionary : Command
    {
        #region Construction
        
        public PluginDictionary()
        {
        }

        #endregion


        #region Command Implementation

        /// <summary>
        /// Returns a corresponding Cmd.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("Disconnect", "Terminate a connection to the domain manager",
                    Disconnect);
            }
        }

        // Disconnect from server
        private void Disconnect()
        {
            // The handler is read from DanteAPI on each call rather than stored, so the command
            // acts on whichever handler is current.
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            var request = new DomainHandlerRequest();
            // The request carries no data beyond its callback, which prints the request and
            // whether the disconnect succeeded.
            request.Callback = completedRequest => Console.WriteLine("Request ({0}) {1}", completedRequest, completedRequest.WasSuccessful ? "succeeded" : "failed");

            domainHandler.RequestDisconnect(request);
        }

        #endregion
    }
}
