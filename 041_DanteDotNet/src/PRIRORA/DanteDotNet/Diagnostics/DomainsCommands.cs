/*
 * Builds a Domains command level holding eleven commands and offers it for attaching under another
 * level. The Export attribute registers the class with MEF as an ICommand. The constructor reads
 * each command's Cmd once into the level, and AddToLevel adds that same level instance to whatever
 * parent it is given.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	[Export(typeof(ICommand))]
	internal sealed class DomainsCommands : ICommand
	{
		private readonly CmdLevel domainsLevel;

		public DomainsCommands()
		{
			domainsLevel = new CmdLevel("Domains", "Domains commands");

			domainsLevel.AddCmd(new DisconnectCommand().Cmd);
			domainsLevel.AddCmd(new DomainDataCommand().Cmd);
			domainsLevel.AddCmd(new GetAddressCommand().Cmd);
			domainsLevel.AddCmd(new GetCurrentDomainInfoCommand().Cmd);
			domainsLevel.AddCmd(new InitiateConnectionCommand().Cmd);
			domainsLevel.AddCmd(new QueryWritePermissionCommand().Cmd);

			domainsLevel.AddCmd(new SetCurrentDomainCommand().Cmd);
			domainsLevel.AddCmd(new SetManualDdmCommand().Cmd);
			domainsLevel.AddCmd(new StartDiscoveryCommand().Cmd);
			domainsLevel.AddCmd(new DomainStateCommand().Cmd);
			domainsLevel.AddCmd(new StopDiscoveryCommand().Cmd);
		}

		public void AddToLevel(CmdLevel level)
		{
			level.AddCmd(domainsLevel);
		}
	}
}
