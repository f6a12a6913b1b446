/*
 * Registers the InitiateConnection command, which reads a user name and password and asks the
 * current domain handler to connect with them. The outcome is reported through the request
 * callback.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet.Domains;
using SolteRen.Domains;


namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Class for "INITIATECONNECTION" command
    /// </summary>
    internal sealed class DirectoryManagerDirectoryManager : Command
    {
        #region Construction

        public DirectoryManagerDirectoryManager()
        {
        }

        #endregion


        #region Command Implementation

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("InitiateConnection", "Initiate a connection to the domain manager",
                    InitiateConnection, new MandatoryArgument("Username", "User name to connect with"),
                    new MandatoryArgument("Password", "Password to connect with"));
            }
        }

        private void InitiateConnection(UserArgumentValues args)
        {
            string userName;
            
            // Both arguments are mandatory, so a missing value just ends the command without a
            // message.
            if (!args.GetValueForArgument("Username", out userName))
            {
                return;
            }

            string password;

            if (!args.GetValueForArgument("Password", out password))
            {
                return;
            }

            DomainHandler domainHandler = DanteAPI.DomainHandler;
            var request = new InitiateConnectionRequest(userName, password);
            // The callback prints the request and whether it succeeded; nothing else acts on the
            // result.
            request.Callback = completedRequest => Console.WriteLine("Request ({0}) {1}", completedRequest, completedRequest.WasSuccessful ? "succeeded" : "failed");
            domainHandler.RequestInitiateConnection(request);
        }

        #endregion
    }
}
