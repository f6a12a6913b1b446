/*
 * Adds a "GetCurrentDomainInfo" command that sends a request to the domain handler. When the
 * callback runs, it prints the returned domain info or, if none came back, the handler's current
 * state.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class DatabaseCollectionActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get { return new PRIRORA.CmdInterp.Cmd("GetCurrentDomainInfo", "Gets info about the current domain",
                PublishDeployment); }
        }

        private void PublishDeployment()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            // ReSharper disable once PossibleNullReferenceException
            var iProxy = new GetCurrentDomainInfoRequest { Callback = FindStore };

            domainHandler.RequestGetCurrentDomainInfo( iProxy);
        }

        /// <summary>
        /// Runs as the request callback. A null CurrentDomainInfo falls through to printing the
        /// state, which is read again from DanteAPI rather than from the handler captured when the
        /// request was sent.
        /// </summary>
        private void FindStore(GetCurrentDomainInfoRequest request)
        {
            if (request.CurrentDomainInfo != null)
            {
                OutputDanteDomainInfoToConsole( request.CurrentDomainInfo);
            }
            else
            {
                Console.WriteLine( "No domain info returned");
                Console.WriteLine( "State is: {0}", DanteAPI.DomainHandler.State);
            }
        }
    }

}
