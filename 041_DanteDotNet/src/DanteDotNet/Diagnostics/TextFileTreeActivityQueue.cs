/*
 * Adds an "InitiateConnection" command that takes mandatory Username and Password arguments. It
 * builds a connection request from them, hands it to the domain handler and prints success or
 * failure when the callback runs.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class TextFileTreeActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("InitiateConnection", "Initiate a connection to the domain manager", PublishDeployment,
                    new PRIRORA.CmdInterp.MandatoryArgument( "Username", "User name to connect with"),
                    new PRIRORA.CmdInterp.MandatoryArgument( "Password", "Password to connect with")
                );
            }
        }

        private void PublishDeployment(PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            string value;
            // If either argument cannot be read, the method returns without printing anything or
            // sending a request; Username is checked before Password.
            if( !arguments.GetValueForArgument( "Username", out value))
            {
                return;
            }
            string value2;
            if (!arguments.GetValueForArgument( "Password", out value2))
            {
                return;
            }
            DomainHandler domainHandler = DanteAPI.DomainHandler;
            InitiateConnectionRequest item = new InitiateConnectionRequest( value, value2);
            // Assigned before the request is handed to the handler, because the callback is the
            // only place the result is reported.
            item.Callback = request =>
                Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
            domainHandler.RequestInitiateConnection(item);
        }
    }

}
