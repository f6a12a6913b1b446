using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet.Domains;
using SolteRen.Domains;


namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Retrieves the domain data from the domain handler
    /// </summary>
    internal sealed class FileInfo : Command
    {
        #region Construction

        public FileInfo()
        {
        }

        #endregion


        #region Command Implementation

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("DomainData", "Show domain data in domain handler",
                    ShowDomainData);
            }
        }

        // Requests to retrieve a list of domains and displays them all on the console
        // The commands assumes that a connection to a domain manager has already been established
        // and the registration is complete.
        private void ShowDomainData()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            var request = new GetDomainDataRequest();
            request.Callback = OnDomainDataReceived;
            // The reply arrives later through OnDomainDataReceived.
            domainHandler.RequestGetDomainData(request);
        }

        private void OnDomainDataReceived(GetDomainDataRequest request)
        {
            var domains = request.DomainData;

            // Null domain data means the handler had nothing to return, so its state is printed to
            // help explain why, for example when no connection has been made.
            if (domains != null)
            {

                Console.WriteLine("Domains: {0}", domains.Count);
                foreach (var domainInfo in domains)
                {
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

        #endregion
    }
}
