/*
 * Registers the GetAddress command, which asks the current domain handler for the address of the
 * connected domain manager and prints it from the request callback.
 */
using System;
using SolteRen.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class VectorList : Command
    {
        #region Construction

        public VectorList()
        {
        }

        #endregion


        #region Command Implementation

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("GetAddress", "Show the address of the connected Domain Manager",
                    ShowAddress);
            }
        }

        // Attempts to retrieve the address of the domain manager we are connected to.
        private void ShowAddress()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            var request = new GetAddressRequest();
            // The D4 format pads the port to at least four digits, so port 80 prints as 0080 after
            // the host name and a colon.
            request.Callback = completedRequest => Console.WriteLine("Address is {0}:{1:D4}", completedRequest.HostnameOrIpAddress, completedRequest.Port);

            domainHandler.RequestGetAddress(request);
        }

        #endregion
    }
}
