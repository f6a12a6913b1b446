/*
 * Prints the domain handler's current State in its ToString form. It reads the property directly
 * and sends no request.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.DanteDotNet;
	using PRIRORA.DanteDotNet.Diagnostics.Domains;

	using SolteRen;
	using PRIRORA.DanteDotNet.Domains;

	internal sealed class DomainStateCommand : Command
	{
		public DomainStateCommand()
		{
		}

		public override Cmd Cmd
		{
			get
			{
				return new(keywords: "State",
					           description: "Show state of domain handler",
					           cmdDelegate: RunCommand);
			}
		}

		private void RunCommand()
		{
			Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
		}
	}
}
