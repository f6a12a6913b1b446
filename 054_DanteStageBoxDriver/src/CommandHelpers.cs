/*
 * Builds the stage box command level for the command interpreter. The exported device command
 * collects every exported ICommand through composition and has each one add itself to its level
 * once imports are satisfied. The device listing command is one of these and prints each hosted
 * device in turn.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteStageBox.Driver
{
	[Export(typeof(IDeviceCommand))]
	internal sealed class StageBoxDeviceCommand : InitComponentImporter<ICommand>, IDeviceCommand
	{
		private readonly CmdLevel commandLevel = new CmdLevel("STAGEbox", "Northwind Network IO Stage Box commands.");

		public CmdBase BuildCmd()
		{
			return commandLevel;
		}

		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();

			// Commands join the level only here, so BuildCmd returns an empty level until imports
			// are satisfied.
			foreach (ICommand command in Components) command.AddToLevel(commandLevel);
		}
	}

	[Export(typeof(ICommand))]
	internal class ShowDevicesCommand : ICommand
	{
		public const string CommandName = "SHOWdevices";
		public const string CommandDescription = "Shows all stage boxes.";

		public void AddToLevel(CmdLevel level)
		{
			level.AddCmd(new Cmd(CommandName, CommandDescription, ShowDevices)); 
		}

		private void ShowDevices(UserArgumentValues arguments)
		{
			foreach (var device in DevicesHost.Instance.HostedDevices) Console.WriteLine(device);
		}
	}
}
