/*
 * RoutingCommands is exported through MEF as an ICommand. Its constructor builds a "Routing"
 * command level holding thirteen commands, and AddToLevel nests that whole level under whichever
 * level it is given.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	[Export(typeof(ICommand))]
	sealed class RoutingCommands : ICommand
	{
		readonly CmdLevel routingLevel;

		public RoutingCommands()
		{
			routingLevel = new CmdLevel("Routing", "Routing commands");
			// Commands are added in this order. Each command object is created only to read its
			// Cmd property.
			routingLevel.AddCmd(new BuilderLoader().Cmd);
			routingLevel.AddCmd(new MethodOptions().Cmd);
			routingLevel.AddCmd(new SelectionInvoker().Cmd);
			routingLevel.AddCmd(new DeviceSystemResetCommand().Cmd);
			routingLevel.AddCmd(new OpenLocalDeviceCommand().Cmd);
			routingLevel.AddCmd(new OpenRemoteDeviceCommand().Cmd);
			routingLevel.AddCmd(new PingDeviceCommand().Cmd);
			routingLevel.AddCmd(new RenameDeviceCommand().Cmd);
			routingLevel.AddCmd(new RequestsCommand().Cmd);
			routingLevel.AddCmd(new DomainToken().Cmd);
			routingLevel.AddCmd(new OutlineType().Cmd);
			routingLevel.AddCmd(new NetworkConverter().Cmd);
			routingLevel.AddCmd(new DiskSet().Cmd);
		}

		void ICommand.AddToLevel(CmdLevel level)
		{
			level.AddCmd(routingLevel);
		}
	}
}
