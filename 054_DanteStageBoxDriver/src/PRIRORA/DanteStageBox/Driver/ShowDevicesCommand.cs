using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Gets information on all the Stage Box devices
    /// </summary>
    [Export(typeof(Diagnostics.ICommand))] // Export attribute is not inherited
    internal class ShowDevicesCommand : DanteStageBox.Driver.Diagnostics.ICommand
    {
        /// <summary>
        /// Command string
        /// </summary>
        public const string CommandString = "SHOWdevices";

        /// <summary>
        /// Help text shown beside the SHOWdevices command in the command level.
        /// </summary>
        public const string CommandHelp = "Shows all stage boxes.";

        public ShowDevicesCommand()
        { }

        /// <summary>
        /// Add this command to specified <paramref name="level"/>
        /// </summary>
        /// <param name="level">Level to add this command to.</param>
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(CommandString, CommandHelp, Execute));
        }

        private void Execute(UserArgumentValues argVals)
        {
            // Every hosted device is listed, not just stageboxes, each written in its ToString
            // form.
            foreach (var sb in DanteDevicesHost.Instance.HostedDevices)
            {
                Console.WriteLine(sb);
            }
        }
    }
}
