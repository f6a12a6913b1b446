/*
 * Provides a console command that asks DanteAPI.DomainHandler to stop automatic discovery of the
 * domain manager. StopDiscovery sends a plain DomainHandlerRequest because the call needs no
 * parameters. The request's callback prints the response and whether it succeeded.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using SolteRen.Domains;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.Domains;
    using PRIRORA.DanteDotNet.Domains;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal sealed class ResourceStream : Command
    {
        public ResourceStream() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "STOpDiscovery",
                    "Stop automatic discovery of DDM",
                    this.StopDiscovery);
            }
        }

        private void StopDiscovery()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;

            var request = new DomainHandlerRequest()
            {
                Callback = response => Console.WriteLine(
                    "Request ({0}) {1}",
                    response,
                    response.WasSuccessful ? "succeeded" : "failed"),
            };
            // The outcome is printed by the callback, not by this method.
            domainHandler.RequestStopDiscovery(request);
        }
    }
}
