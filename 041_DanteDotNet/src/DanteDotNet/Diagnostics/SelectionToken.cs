/*
 * Provides a console command that requests information about the current domain from
 * DanteAPI.DomainHandler. GetCurrentDomainInfo sends a GetCurrentDomainInfoRequest, and its
 * callback, OnCurrentDomainInfoReceived, prints the returned info through
 * OutputDanteDomainInfoToConsole.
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
    internal sealed class SelectionToken : Command
    {
        public SelectionToken() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "GetCurrentDomainInfo",
                    "Gets info about the current domain",
                    this.GetCurrentDomainInfo);
            }
        }

        private void GetCurrentDomainInfo()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;

            var request = new GetCurrentDomainInfoRequest()
            {
                Callback = this.OnCurrentDomainInfoReceived,
            };
            domainHandler.RequestGetCurrentDomainInfo(request);
        }

        /// <summary>
        /// The response arrives as a GetCurrentDomainInfoRequest whose CurrentDomainInfo holds the
        /// result.
        /// </summary>
        private void OnCurrentDomainInfoReceived(GetCurrentDomainInfoRequest request)
        {
            if (request.CurrentDomainInfo != null)
            {
                OutputDanteDomainInfoToConsole(request.CurrentDomainInfo);
            }
            else
            {
                // When no info came back, the handler's current State is printed instead, so the
                // cause can be judged from the console.
                Console.WriteLine("No domain info returned");
                Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
            }
        }
    }
}
