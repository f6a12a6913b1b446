/*
 * Adds a domain command that sends DanteAPI.DomainHandler a request to start automatic discovery
 * of the domain manager, the counterpart of the stop-discovery command. The request's callback
 * prints the request and whether it succeeded.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ReferenceEventArgsSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public ReferenceEventArgsSymbolSite()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("STArtDiscovery", "Start automatic discovery of DDM", StartDiscovery);
            }
        }

        void StartDiscovery()
        {
            DanteAPI.DomainHandler.RequestStartDiscovery(new DomainHandlerRequest()
            {
                Callback = (request) => Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
            });
        }
    }
}
