/*
 * Adds a "GetAddress" command that asks the domain handler for the connected domain manager's host
 * and port, and prints them from the request callback.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class TextFileOptionsActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get { return new PRIRORA.CmdInterp.Cmd("GetAddress", "Show the address of the connected Domain Manager", PublishDeployment); }
        }

        private void PublishDeployment()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            // ReSharper disable once PossibleNullReferenceException
            var iProxy = new GetAddressRequest { Callback = request =>
                Console.WriteLine( "Address is {0}:{1:D4}", request.HostnameOrIpAddress, request.Port) };

            // The {1:D4} format pads an integral port to at least four digits, so port 80 prints
            // as host:0080 while 8000 prints unchanged.
            domainHandler.RequestGetAddress( iProxy);
        }


    }

}
