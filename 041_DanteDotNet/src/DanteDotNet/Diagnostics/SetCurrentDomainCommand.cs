/*
 * Makes a named domain current through the domain handler and prints whether the request succeeded
 * once its callback runs.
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

	internal sealed class SetCurrentDomainCommand : Command
	{
		public SetCurrentDomainCommand()
		{
		}

		public override Cmd Cmd
		{
			get
			{
				return new(keywords: "SetCurrentDomain",
					           description: "Sets the current domain",
					           cmdDelegate: RunCommand,
					           new MandatoryArgument("Name", "Name of the domain to make current"));
			}
		}

		private void RunCommand(UserArgumentValues args)
		{
			// A missing Name ends the command without sending a request.
			if(!args.GetValueForArgument("Name", out string domainName))
			{
				return;
			}

			// Ad-hoc names are sent as the fixed DanteDomainUuid.AdHoc rather than by name, while
			// any other name goes to the handler as typed. Both paths report the outcome through
			// the same kind of callback.
			if(domainName.IsAdHocDomainName())
			{
				DomainHandler domainHandler = DanteAPI.DomainHandler;
				// The value of the domain name string is irrelevant for ad-hoc domains.
				SetCurrentDomainRequest request = new(DanteDomainUuid.AdHoc);
				request.Callback = (r) => Console.WriteLine("Request ({0}) {1}", r, r.WasSuccessful ? "succeeded" : "failed");
				domainHandler.RequestSetCurrentDomain(request);
			}
			else
			{
				DomainHandler domainHandler = DanteAPI.DomainHandler;
				SetCurrentDomainRequest request = new(domainName);
				request.Callback = (r) => Console.WriteLine("Request ({0}) {1}", r, r.WasSuccessful ? "succeeded" : "failed");
				domainHandler.RequestSetCurrentDomain(request);
			}
		}
	}
}
