/*
 * Adds a "DomainData" command that requests the domains held by the domain handler and prints them
 * from the callback. It prints a count line, then each domain after a blank line. A null list
 * prints a notice and the handler's state instead.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using System.Collections.Generic;
using SolteRen;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ProcessTokenActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get { return new PRIRORA.CmdInterp.Cmd("DomainData", "Show domain data in domain handler", PublishDeployment); }
        }

        private void PublishDeployment()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            // ReSharper disable once PossibleNullReferenceException
            var iProxy = new GetDomainDataRequest {Callback = FindStore};

            domainHandler.RequestGetDomainData( iProxy);
        }

        private void FindStore(GetDomainDataRequest request)
        {
            List<DanteDomainInfo> domainData = request.DomainData;
            // An empty but non-null list still counts as data: it prints "Domains: 0" and nothing
            // more, without the state line.
            if (domainData != null)
            {
                Console.WriteLine( "Domains: {0}", domainData.Count);

                foreach ( DanteDomainInfo danteDomainInfo in domainData)
                {
                    // Separates the blocks, so for example three domains give three blocks, each
                    // after a blank line, following the count.
                    Console.WriteLine();
                    OutputDanteDomainInfoToConsole( danteDomainInfo);
                }
            }
            else
            {
                Console.WriteLine( "No domain data returned");
                Console.WriteLine( "State is: {0}", DanteAPI.DomainHandler.State);
            }
        }
    }

}
