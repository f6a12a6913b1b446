using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet.Domains;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class BookmarkTableDirectoryManager : Command
    {
        #region Construction

        public BookmarkTableDirectoryManager()
        {
        }

        #endregion


        #region Command Implementation

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("GetCurrentDomainInfo", "Gets info about the current domain",
                    ShowCurrentDomainInfo);
            }
        }

        // Requests to retrieve the current domain info (read-only) and displays it on the console
        // The command assumes that a connection to a domain manager has already been established
        // and the registration is complete.
        private void ShowCurrentDomainInfo()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            var request = new GetCurrentDomainInfoRequest();
            request.Callback = OnCurrentDomainInfoReceived;
            domainHandler.RequestGetCurrentDomainInfo(request);
        }

        private void OnCurrentDomainInfoReceived(GetCurrentDomainInfoRequest request)
        {
            // Null means no current domain info was available; the handler state is printed
            // instead.
            var currentDomain = request.CurrentDomainInfo;

            if (currentDomain != null)
            {
                OutputDanteDomainInfoToConsole(currentDomain);
            }
            else
            {
                Console.WriteLine("No domain info returned");
                Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
            }
        }

        #endregion
    }
}
