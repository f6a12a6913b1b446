/*
 * Provides a console command that fetches all domain data held by DanteAPI.DomainHandler and
 * prints each domain. ShowDomainData sends a GetDomainDataRequest. Its callback,
 * OnDomainDataReceived, prints the count and then each domain through
 * OutputDanteDomainInfoToConsole.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;

    using SolteRen.Domains;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.Domains;
    using PRIRORA.DanteDotNet.Domains;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal sealed class VectorType : Command
    {
        public VectorType() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "DomainData",
                    "Show domain data in domain handler",
                    this.ShowDomainData);
            }
        }

        private void ShowDomainData()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;

            var request = new GetDomainDataRequest()
            {
                Callback = this.OnDomainDataReceived,
            };
            domainHandler.RequestGetDomainData(request);
        }

        private void OnDomainDataReceived(GetDomainDataRequest request)
        {
            List<DanteDomainInfo> domains = request.DomainData;
            // A null list means no data came back, and the handler's State is printed instead. An
            // empty list is not null, so it prints "Domains: 0" and nothing more.
            if (domains != null)
            {
                Console.WriteLine("Domains: {0}", domains.Count);
                foreach (DanteDomainInfo domainInfo in domains)
                {
                    // A blank line separates each domain's block from the one before it, including
                    // the first block from the count line.
                    Console.WriteLine();
                    OutputDanteDomainInfoToConsole(domainInfo);
                }
            }
            else
            {
                Console.WriteLine("No domain data returned");
                Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
            }
        }
    }
}
