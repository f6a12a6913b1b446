/*
 * Builds a "Conmon" command level and fills it with the Cmd of each ConMon diagnostic command. The
 * Export attribute makes the class discoverable through MEF as an ICommand. AddToLevel then nests
 * the prebuilt level under whatever parent level the host passes in.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
[Export(typeof(ICommand))]
internal class ConMonCommands : ICommand
{
	private readonly CmdLevel conMonLevel;

	private ConMonCommands()
	{
		conMonLevel = new CmdLevel("Conmon", "ConMon commands");
		// Each command instance is created only to read its Cmd property. The instances are not
		// kept.
		conMonLevel.AddCmd(new ClientStateCommand().Cmd);
		conMonLevel.AddCmd(new ControlMessageTimeoutCommand().Cmd);
		conMonLevel.AddCmd(new DiagSummaryThreadCommand().Cmd);
		conMonLevel.AddCmd(new ManagerCommand().Cmd);
		conMonLevel.AddCmd(new PrintDirectionsCommand().Cmd);
		conMonLevel.AddCmd(new PrintChannelTypesCommand().Cmd);
		conMonLevel.AddCmd(new ProfilerCommand().Cmd);
		conMonLevel.AddCmd(new TreeNodeSerializerActivityQueue().Cmd);
		conMonLevel.AddCmd(new ActivatorAttributeActivityQueue().Cmd);
		conMonLevel.AddCmd(new ReferenceFactoryActivityQueue().Cmd);
		conMonLevel.AddCmd(new AspectConverterActivityQueue().Cmd);
	}

	void ICommand.AddToLevel(CmdLevel level)
	{
		// The same level instance built in the constructor is added here, not a fresh copy.
		level.AddCmd(conMonLevel);
	}
}
}
