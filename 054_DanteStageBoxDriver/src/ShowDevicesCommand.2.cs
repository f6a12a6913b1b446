namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteStageBox.Driver.Diagnostics;
    using PRIRORA.TempestDante.IODevice;

    /// <summary>
    /// Provides a command plugin that shows all stage boxes.
    /// </summary>
    [Export(typeof(ICommand))]
    internal class ShowDevicesCommand : ICommand
    {
        /// <summary>
        /// The name
        /// </summary>
        public const string CommandName = "SHOWdevices";

        /// <summary>
        /// The description
        /// </summary>
        public const string CommandDescription = "Shows all stage boxes."; 

        /// <summary>
        /// Add the command to the level.
        /// </summary>
        public void AddToLevel(CmdLevel level)
        {
            // The command takes no arguments, so any arguments passed are left unused.
            level.AddCmd(new Cmd(CommandName, CommandDescription, this.ShowDevices));
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        private void ShowDevices(UserArgumentValues arguments)
        {
            foreach (var deviceDriver in DevicesHost.Instance.HostedDevices)
            {
                // Every hosted device is printed, not only stage boxes, using each device's own
                // string form.
                Console.WriteLine(deviceDriver);
            }
        }
    }
}
