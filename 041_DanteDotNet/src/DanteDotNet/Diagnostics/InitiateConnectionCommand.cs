/*
 * Starts a connection to the domain manager with a user name and password taken from the command
 * line. It prints whether the request succeeded once its callback runs.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.DanteDotNet;
	using PRIRORA.DanteDotNet.Diagnostics.Domains;

	using SolteRen;
	using SolteRen.Domains;
	using PRIRORA.DanteDotNet.Domains;

	internal sealed class InitiateConnectionCommand : Command
	{
		public InitiateConnectionCommand()
		{
		}

		public override Cmd Cmd
		{
			get
			{
				return new(keywords: "InitiateConnection",
					           description: "Initiate a connection to the domain manager",
					           cmdDelegate: RunCommand,
					           new MandatoryArgument("Username", "User name to connect with"),
                               new MandatoryArgument("Password", "Password to connect with"));
			}
		}

		private void RunCommand(UserArgumentValues args)
		{
            // If either argument is missing, the command ends here with no request sent and
            // nothing printed.
            if(!args.GetValueForArgument("Username", out string userName))
            {
                return;
            }
            if(!args.GetValueForArgument("Password", out string password))
            {
                return;
            }

			DomainHandler domainHandler = DanteAPI.DomainHandler;

            InitiateConnectionRequest request = new(userName, password);
            // The first placeholder prints the request object's own ToString form, the second its
            // outcome.
            request.Callback = (r) => Console.WriteLine("Request ({0}) {1}", r, r.WasSuccessful ? "succeeded" : "failed");
			domainHandler.RequestInitiateConnection(request);
		}
	}
}
