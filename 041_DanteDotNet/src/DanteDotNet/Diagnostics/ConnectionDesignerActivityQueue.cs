/*
 * Adds a "Disconnect" console command that asks the domain handler to drop its connection to the
 * domain manager, and prints whether that request succeeded once its callback runs.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ConnectionDesignerActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get { return new PRIRORA.CmdInterp.Cmd("Disconnect", "Terminate a connection to the domain manager", PublishDeployment); }
        }

        private void PublishDeployment()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            // ReSharper disable once PossibleNullReferenceException
            var iProxy = new DomainHandlerRequest { Callback = request =>
                Console.WriteLine( "Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed") };
            // The outcome is reported only through the callback; nothing is printed when this call
            // returns.
            domainHandler.RequestDisconnect(iProxy);
        }
    }
}
