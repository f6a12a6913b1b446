/*
 * Provides a console command that asks the domain handler to open a connection to the domain
 * manager with a user name and password given on the command line. InitiateConnection reads both
 * mandatory arguments, builds an InitiateConnectionRequest from them and passes it to
 * DanteAPI.DomainHandler. The request's callback prints the response and whether it succeeded.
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
    internal sealed class MemoryEditor : Command
    {
        public MemoryEditor() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "InitiateConnection",
                    "Initiate a connection to the domain manager",
                    this.InitiateConnection,
                    new MandatoryArgument(
                        "Username",
                        "User name to connect with"),
                    new MandatoryArgument(
                        "Password",
                        "Password to connect with"));
            }
        }

        private void InitiateConnection(UserArgumentValues arguments)
        {
            // If either argument cannot be read, the method returns silently, so no request is
            // sent and nothing is printed.
            if (!arguments.GetValueForArgument("Username", out string username))
            {
                return;
            }

            if (!arguments.GetValueForArgument("Password", out string password))
            {
                return;
            }

            DomainHandler domainHandler = DanteAPI.DomainHandler;

            // The first placeholder prints the response object itself, followed by the success or
            // failure word.
            var request = new InitiateConnectionRequest(username, password)
            {
                Callback = response => Console.WriteLine(
                    "Request ({0}) {1}",
                    response,
                    response.WasSuccessful ? "succeeded" : "failed"),
            };
            domainHandler.RequestInitiateConnection(request);
        }
    }
}
