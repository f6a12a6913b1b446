/*
 * Adds a domain-handler console command that sends DanteAPI.DomainHandler a request to stop
 * automatic discovery of the domain manager; the callback set on the request prints the request
 * and whether it succeeded.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class AddinInfoSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public AddinInfoSymbolSite()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                // A new Cmd is built on every read of this property, each bound to StopDiscovery.
                return new Cmd("STOpDiscovery", "Stop automatic discovery of DDM", StopDiscovery);
            }
        }

        void StopDiscovery()
        {
            DanteAPI.DomainHandler.RequestStopDiscovery(new DomainHandlerRequest()
            {
                Callback = (request) => Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
            });
        }
    }
}
