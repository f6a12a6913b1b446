/*
 * Exposes a console command that builds a domain handler request and passes it to the shared
 * domain handler's disconnect call. The outcome is reported through a callback attached to the
 * request, not by the command method itself.
 */
using PRIRORA.DanteDotNet.Domains;
using System;
using Cmd = PRIRORA.CmdInterp.Cmd;
using CmdDelegate = PRIRORA.CmdInterp.CmdDelegate;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    using SolteRen.Domains;

    internal sealed class DisconnectCommand : global::PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public DisconnectCommand()
        {
        }

        public override Cmd Cmd
        {
            get { return new Cmd("Disconnect", "Terminate a connection to the domain manager", new CmdDelegate(RequestDisconnect)); }
        }

        private void RequestDisconnect()
        {
            DomainHandler domainHandler = global::PRIRORA.DanteDotNet.DanteAPI.DomainHandler;
            var request = new DomainHandlerRequest();
            // The callback prints the completed request and whether it succeeded. It must be set
            // before the request is handed to the handler.
            request.Callback = completedRequest => Console.WriteLine("Request ({0}) {1}", completedRequest, completedRequest.WasSuccessful ? "succeeded" : "failed");
            domainHandler.RequestDisconnect(request);
        }
    }
}
