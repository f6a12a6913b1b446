using System;
using SolteRen.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet.Domains;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	// domain select
	internal sealed class SetCurrentDomainCommand : Command
	{
		#region private

		/// <summary>
		/// Event handler that is called when the SetCurrentDomain command is ran.
		/// </summary>
		/// <param name="args">
		/// Based on the passed in domain name, either the ad-hoc domain or the named domain is made current.
		/// </param>
		private void Execute(UserArgumentValues args)
		{
			string name;
			// If the Name argument cannot be read, nothing is requested and nothing is printed.
			if (args.GetValueForArgument("Name", out name))
			{
				// Names recognised as the ad-hoc domain are sent as the fixed ad-hoc UUID rather
				// than by name; every other name is passed through as given.
				if (name.IsAdHocDomainName())
				{
					DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(DanteDomainUuid.AdHoc)
					{
						Callback = request => Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
					});
				}
				else
				{
					DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(name)
					{
						Callback = request => Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
					});
				}
			}
		}
		#endregion

		#region overriden

		/// <summary>
		/// <see cref="Command.Cmd"/>
		/// </summary>
		public override Cmd Cmd
		{
			get
			{
				return new Cmd("SetCurrentDomain", "Sets the current domain", Execute,
					new MandatoryArgument("Name", "Name of the domain to make current"));
			}
		}

		#endregion
	}
}
